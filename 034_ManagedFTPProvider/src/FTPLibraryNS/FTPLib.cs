using System;

using System.Net;

using System.Net.Sockets;

using System.IO;

using System.Collections;

using System.Collections.Generic;

using System.Text;

using System.Reflection;

using System.Threading;

using System.Runtime.InteropServices;

using System.Linq;

using USBServer;

using Utilities;



namespace FTPLibraryNS

{

	public class FTPLib : IDisposable

	{

		/// <summary>
		/// 512 * 1024 - 1 = 524287 bytes; sizes the one buffer used both by readLine for control
		/// replies and by every data Receive or file Read, so no single chunk is larger than this.
		/// </summary>
		private static int BLOCK_SIZE = 512 * 1024 - 1;

		/// <summary>
		/// 1 * 1024 * 1024 * 1024 = 1073741824, which still fits in int before widening to long;
		/// upload forces a collection each time its running byte count passes this value and then
		/// resets that count.
		/// </summary>
		private static long DO_GC_AFTER_PACKETS_SENT = 1 * 1024 * 1024 * 1024;



		/// <summary>
		/// Stage tag carried by progress events; download raises Download and upload raises Upload,
		/// and no code here raises Login.
		/// </summary>
		public enum FTPStage

		{

			Login,

			Download,

			Upload

		}



		/// <summary>
		/// Payload of ReportProgressStatus. For downloads TotalLength is the local file's length
		/// written so far, so it grows with CurrentLength rather than showing the remote size; for
		/// uploads it is the full local file length.
		/// </summary>
		public class ReportProgressStatusEventArgs : EventArgs

		{

			public ReportProgressStatusEventArgs(FTPStage _Stage, long _CurrentLength, long _TotalLength)

			{

				Stage = _Stage;

				CurrentLength = _CurrentLength;

				TotalLength = _TotalLength;

			}



			public FTPStage Stage;

			public long CurrentLength;

			public long TotalLength;

		}



		/// <summary>
		/// Raised once per data chunk during download and upload, with EventOwnerObject as sender
		/// and a ReportProgressStatusEventArgs as the argument, so handlers must cast e to read the
		/// numbers.
		/// </summary>
		public event EventHandler ReportProgressStatus;



		/// <summary>
		/// Passed unchanged as the sender of ReportProgressStatus; left null unless the caller sets
		/// it.
		/// </summary>
		public object EventOwnerObject;



		/// <summary>
		/// Read only at the start of each TraverseFTP call; once true, the next nested call returns
		/// false and every level above it returns false in turn, ending the walk.
		/// </summary>
		public bool bSyncInterrupted = false;



		// Variables

		private List<String> mesCache = new List<string>();

		private String remoteHost;

		private String remotePath;

		private String remoteUser;

		private String remotePass;

		/// <summary>
		/// Scratch text: readLine appends received control data here and getFileList builds the
		/// listing here; readReply clears it before each reply.
		/// </summary>
		private String mes;

		/// <summary>
		/// When non-empty, Login and createDataSocket connect through adb forwards created for this
		/// serial, and cleanup and closeDataSocket remove them.
		/// </summary>
		private string adbDeviceSerialNumber;



		/// <summary>
		/// -1 means the last ASS query failed or could not be parsed; upload skips the space check
		/// in that case and refuses outright when the value is 0.
		/// </summary>
		private long lAvailableStorageSize = -1;



		/// <summary>
		/// Port of the FTP server; with adb in use it is the device-side end of the control
		/// forward, not the port actually dialled.
		/// </summary>
		private int remotePort;

		/// <summary>
		/// Byte count of the latest Receive or Read, shared by readLine, download and upload;
		/// download's loop ends when it becomes 0.
		/// </summary>
		private int bytes;

		/// <summary>
		/// Control connection; null before Login and after cleanup.
		/// </summary>
		private Socket clientSocket;

		/// <summary>
		/// Three-digit code of the latest reply; readReply sets it to 0 first, so it stays 0 when
		/// nothing could be read or parsed.
		/// </summary>
		private int retValue;

		private bool debug;

		/// <summary>
		/// True only after USER and, if asked for, PASS were accepted; cleanup sets it back to
		/// false, and each public operation logs in while it is false.
		/// </summary>
		public bool logined;

		/// <summary>
		/// Full text of the latest final reply line, code included and usually ending in '\r'
		/// because readLine splits only on '\n'.
		/// </summary>
		private String reply;

		/// <summary>
		/// Shared by control reads, listings, downloads and uploads, so its contents are only valid
		/// until the next socket or file read.
		/// </summary>
		private byte[] buffer = new byte[BLOCK_SIZE];

		private Encoding UTF8 = Encoding.UTF8;

		/// <summary>
		/// Data socket of the transfer in progress; each transfer creates it through
		/// createDataSocket and closeDataSocket sets it back to null.
		/// </summary>
		private Socket cSocket;

		/// <summary>
		/// Server-side data port taken from the latest PASV reply; closeDataSocket uses it together
		/// with DataForwardPort to remove the adb forward.
		/// </summary>
		private int DataSocketPort;
		// the local port that adb forwards to DataSocketPort (Mono gives no RemoteEndPoint once the
		// data socket is shut down)
		private int DataForwardPort;



		/// <summary>
		/// m_sbFileResult and m_arrayFileList receive the same file paths from TraverseFTP; the
		/// builder stores them newline-terminated for GetAllFiles.
		/// </summary>
		public StringBuilder m_sbFileResult = null;

		public StringBuilder m_sbDirectoryResult = null;

		/// <summary>
		/// Folder results are kept the same way, but AddFolderToList adds only to this list, so
		/// such entries never appear in GetAllDirs.
		/// </summary>
		public ArrayList m_arrayFileList = null;

		public ArrayList m_arrayFolderList = null;

		// Constructor

		public FTPLib()

		{

			// Defaults: anonymous login to localhost on port 21 with remote path ".", which chdir
			// treats as no change, and no adb serial, so connections go straight to the host.
			remoteHost = "localhost";

			remotePath = ".";

			remoteUser = "anonymous";

			remotePass = "";

			remotePort = 21;

			debug = false;

			logined = false;

			m_sbFileResult = new StringBuilder();

			m_sbDirectoryResult = new StringBuilder();

			m_arrayFileList = new ArrayList();

			m_arrayFolderList = new ArrayList();

		}



		/// <summary>
		/// close releases the data socket first and then the control socket and any adb forwards;
		/// both steps check for null, so repeated calls do nothing more.
		/// </summary>
		public void Dispose()

		{

			close();

		}



		/// <summary>
		/// Runs Dispose so that sockets and adb forwards are released even when the owner never
		/// disposed the instance.
		/// </summary>
		~FTPLib()

		{

			Dispose();

		}



		/// <summary>
		/// ServerIP must be a literal IPv4 address, since Login hands it to IPAddress.Parse and
		/// does no name lookup.
		/// </summary>
		public FTPLib(String ServerIP, int ServerPort, String RemoteDir, String UserID, String Password, string ADBDeviceSerialNumber)

		{

			setRemoteHost(ServerIP);

			setRemotePath(RemoteDir);

			setRemoteUser(UserID);

			setRemotePass(Password);

			setRemotePort(ServerPort);

			setADBDeviceSerialNumber(ADBDeviceSerialNumber);

			debug = false;

			logined = false;

			m_sbFileResult = new StringBuilder();

			m_sbDirectoryResult = new StringBuilder();

			m_arrayFileList = new ArrayList();

			m_arrayFolderList = new ArrayList();

		}



		// Properties

		public void setRemoteHost(String remoteHost)

		{

			this.remoteHost = remoteHost;

		}



		public String getRemoteHost()

		{

			return remoteHost;

		}



		public void setRemotePort(int remotePort)

		{

			this.remotePort = remotePort;

		}



		public int getRemotePort()

		{

			return remotePort;

		}



		public void setRemotePath(String remotePath)

		{

			this.remotePath = remotePath;

		}



		public String getRemotePath()

		{

			return remotePath;

		}



		public void setRemoteUser(String remoteUser)

		{

			this.remoteUser = remoteUser;

		}



		public void setRemotePass(String remotePass)

		{

			this.remotePass = remotePass;

		}



		public void setADBDeviceSerialNumber(string adbDeviceSerialNumber)

		{

			this.adbDeviceSerialNumber = adbDeviceSerialNumber;

		}



		/// <summary>
		/// Stores the result in lAvailableStorageSize instead of returning it. The reply to the ASS
		/// command is split on spaces and the second token parsed: for a reply such as "226 1048576
		/// bytes" the tokens are "226", "1048576" and "bytes", giving 1048576. At least three
		/// tokens are required, and the reply still carries its '\r', so "226 1048576" alone gives
		/// two tokens and leaves -1.
		/// </summary>
		public void getAvailableStorageSize()

		{

			lAvailableStorageSize = -1; //set initial value



			if (!logined)

			{

				login();



				if (!logined)

				{

					Log.WriteLog("FTPLib", Level.Info, "getAvailableStorageSize, NOT login");

					return;

				}

			} // if

			if (!sendCommand("ASS"))

			{

				Log.WriteLog("FTPLib", Level.Info, "getAvailableStorageSize, sendCommand ASS failed: " + reply);

				return;

			}



			// 150, 125 and 226 are all taken as success for this query.
			if (retValue != 150 && retValue != 125 && retValue != 226)

			{

				Log.WriteLog("FTPLib", Level.Info, "getAvailableStorageSize, return value failed: " + reply);

				return;

			}



			Log.WriteLog("FTPLib", Level.Info, "getAvailableStorageSize, reply: " + reply);



			if (reply != null)

			{

				char[] split = new char[] { ' ' };

				string[] ASS = reply.Split(split);

				if (ASS.Length > 2)

				{

					lAvailableStorageSize = Convert2Long(ASS[1]);

					Log.WriteLog("FTPLib", Level.Info, "getAvailableStorageSize, lAvailableStorageSize: " + lAvailableStorageSize);

				}

			}

		} //end of getAvailableStorageSize



		/// <summary>
		/// Returns -1 for text that is not an integer, which callers of getAvailableStorageSize
		/// read as unknown; out-of-range digits raise OverflowException, which is not caught here.
		/// </summary>
		public Int64 Convert2Long(string Str1)

		{

			try

			{

				Int64 x = Int64.Parse(Str1);

				return x;

			}

			catch (FormatException)

			{

				System.Console.WriteLine("Parameter is not in required format");

				return -1;

			}

		} //end of Convert2Long



		// Methods



		// Get all files under the current remote path

		public String[] getFileList(String mask)

		{

			// Sends LIST for the mask over a new passive connection and returns the raw listing
			// split into lines. Returns null only when login fails; a failed PASV, LIST or
			// completion reply throws instead. An empty listing yields a single "" element, which
			// getFileExists and getFileSize read as not found.
			Log.WriteLog("FTPLib", Level.Info, "getFileList : " + mask);



			List<Byte> lb = new List<byte>();



			if (!logined)

			{

				login();

				if (!logined)

				{

					return null;

				}

			}



			// PASV has to come before LIST so that the data connection exists when the server
			// starts sending.
			cSocket = createDataSocket();



			if (cSocket == null)

			{

				Log.WriteLog("FTPLib", Level.Info, "getFileList, createDataSocket failed");

				throw new Exception("0x0003 createDataSocket failed");

			}



			if (!sendCommand("LIST " + mask))

			{

				Log.WriteLog("FTPLib", Level.Info, "getFileList, sendCommand LIST failed: " + reply);

				throw new Exception("0x0003 sendCommand LIST failed");

			}



			// 226 is also accepted here, for a reply that reports completion straight away.
			if ((retValue != 150) && (retValue != 125)&&(retValue!=226))

			{

				Log.WriteLog("FTPLib", Level.Info, "getFileList, return value failed: " + reply);

				throw new Exception("0x6005 getFileList, return value failed: " + reply);

			}



			mes = "";

			byte[] bufferTemp = null;



			// Reads until Receive returns 0, meaning the server closed the data connection after
			// sending the whole listing.
			while (true)

			{

				int received = cSocket.Receive(buffer, buffer.Length, 0);



				if (received > 0)

					bufferTemp = new byte[received];//让temp数组长度为读取到的字符个数，再把buffer赋值给temp

				else

					break;



				Array.Copy(buffer, bufferTemp, received);

				lb.AddRange(bufferTemp);

			}

			// Bytes are gathered first and decoded once, so a multi-byte UTF-8 character split
			// across two Receive calls still decodes correctly.
			mes += UTF8.GetString(lb.ToArray());

			Log.WriteLog("FtpLib", Level.Info, "getFileList, mes: " + mes);



			char[] split1 = new char[] { '\n' };

			// Splitting only on '\n' leaves each line ending in '\r', which the name extraction in
			// ParsePath, getFileExists and getFileSize relies on; a listing ending in '\n' also
			// leaves a final empty element.
			string[] mesArr = mes.Split(split1);



			// The data socket is closed before the completion reply is read; the 226 or 250 read
			// next reports the end of the transfer.
			cSocket.Shutdown(SocketShutdown.Both);

			closeDataSocket();  //用reply获取PASV结束时的响应码



			readReply();

			if (retValue != 226 && retValue != 250)

			{

				Log.WriteLog("FTPLib", Level.Info, "getFileList, close PASV and return value failed: " + reply);

				throw new Exception("0x6005 getFileList, close PASV and return value failed: " + reply);

			}



			return mesArr;

		} // getFileList



		// 初始化遍历数据

		public void InitTraversal()

		{

			// Call before TraverseFTP, which only appends; otherwise results of earlier walks stay
			// in the lists and builders.
			Log.WriteLog("FTPLib", Level.Info, "InitTraversal");

			this.m_arrayFileList.Clear();

			this.m_arrayFolderList.Clear();

			if (this.m_sbFileResult.Length > 0)

			{

				this.m_sbFileResult.Remove(0, this.m_sbFileResult.Length);

			}



			if (this.m_sbDirectoryResult.Length > 0)

			{

				this.m_sbDirectoryResult.Remove(0, this.m_sbDirectoryResult.Length);

			}

		}



		// 解析FTP返回列表的路径字符串

		private string ParsePath(string line)

		{

			// Extracts the name from a Unix-style long listing line by skipping the first eight
			// non-empty space-separated fields and taking the rest up to '\r', so names with
			// spaces survive. nPosIx adds each token's length plus one separator, empty tokens
			// from repeated spaces included. For "-rw-r--r-- 1 u g 42 Jan 1 10:00 a b.txt\r" the
			// eighth field "10:00" ends at 31, nPosIx becomes 32 and the result is "a b.txt".
			// Without a '\r', crlfIx is -1 and Substring throws.
			string path = string.Empty;



			// Find the start of the file or folder name

			int crlfIx = line.IndexOf('\r');



			int nPosIx = 0;

			int nSpaceCount = 0;



			string[] arr;

			char[] seps = { ' ', '\r' };

			arr = line.Split(seps);



			foreach (string blk in arr)

			{

				nPosIx += blk.Length + 1;

				if (blk != "")

				{

					nSpaceCount++;

				}

				if (nSpaceCount == 8)

				{

					break;

				}

			}



			path = line.Substring(nPosIx, crlfIx - nPosIx);



			return path;

		}



		// 递归遍历FTP上的文件与文件夹数据的方法

		public bool TraverseFTP(string strFolder)

		{

			// Depth-first walk: lines starting with '-' are recorded as files, lines starting with
			// 'd' as folders and then walked at once, and all other lines are ignored. Paths are
			// joined with a backslash below the starting folder, an empty start giving bare names,
			// and the joined path is what the nested LIST is sent with. Returns false on
			// interruption, a null listing, or any exception, and a false from a nested call ends
			// the whole walk.
			Log.WriteLog("FTPLib", Level.Info, MethodBase.GetCurrentMethod().Name + ", traverse folder: " + strFolder);

			if (bSyncInterrupted)

			{

				Log.WriteLog("FTPLib", Level.Info, "Interrupt TraverseFTP(), return false");

				return false;

			}

			try

			{

				// The whole listing is read and the data connection closed before recursing, so
				// nested calls can open their own data connections while this loop runs.
				string[] fileList = this.getFileList(strFolder);



				if (fileList == null)

					return false;



				foreach (string str in fileList)

				{

					if (str.Length > 0 && str.Substring(0, 1).Equals("-"))         //获取到最后的路径文件 

					{

						string pathname = ParsePath(str);



						if (!pathname.Equals(""))

						{

							if (strFolder.Equals(string.Empty))

							{

								this.m_arrayFileList.Add(pathname);

								this.m_sbFileResult.Append(pathname);

								Log.WriteLog("FTPLib", Level.Info, "Get file: " + pathname);

							}

							else

							{

								this.m_arrayFileList.Add(strFolder + "\\" + pathname);

								this.m_sbFileResult.Append(strFolder + "\\" + pathname);

								Log.WriteLog("FTPLib", Level.Info, "Get file: " + strFolder + "\\" + pathname);

							}

							this.m_sbFileResult.Append("\n");

						}

					}//if

					else if (str.Length > 0 && str.Substring(0, 1).Equals("d"))		//判断当前目录的下一级是否还有目录 

					{

						string pathname = ParsePath(str);



						if (!pathname.Equals(""))

						{

							if (strFolder.Equals(string.Empty))

							{

								this.m_arrayFolderList.Add(pathname);

								this.m_sbDirectoryResult.Append(pathname);

								Log.WriteLog("FTPLib", Level.Info, "Get folder: " + pathname);

							}

							else

							{

								this.m_arrayFolderList.Add(strFolder + "\\" + pathname);

								this.m_sbDirectoryResult.Append(strFolder + "\\" + pathname);

								Log.WriteLog("FTPLib", Level.Info, "Get folder: " + strFolder + "\\" + pathname);

							}

							this.m_sbDirectoryResult.Append("\n");

							bool blnStatus;

							if (strFolder.Equals(string.Empty))

							{

								blnStatus = this.TraverseFTP(pathname);

							}

							else

							{

								blnStatus = this.TraverseFTP(strFolder + "\\" + pathname);

							}

							if (!blnStatus)

							{

								return false;

							}

						}

					}//else if 

				}//foreach 

			}

			catch (Exception ex)

			{

				Log.WriteLog("FTPLib", Level.Info, "TraverseFTP error: " + ex.Message);

				return false;

			}



			return true;

		}



		// 返回最终获取到的文件列表

		public string[] GetAllFiles()

		{

			// Removes the final '\n' from m_sbFileResult in place and splits the rest, so "a\nb\n"
			// becomes "a\nb" and yields "a" and "b". An empty builder gives an empty array; an
			// exception gives null.
			string[] fileList;



			try

			{

				if (this.m_sbFileResult.Length > 0)

				{

					this.m_sbFileResult.Remove(this.m_sbFileResult.ToString().LastIndexOf('\n'), 1);



					fileList = this.m_sbFileResult.ToString().Split('\n');

				}

				else

				{

					fileList = new string[0];

				}

			}

			catch (Exception ex)

			{

				Log.WriteLog("FTPLib", Level.Info, "GetAllFiles error: " + ex.Message);

				fileList = null;

			}



			return fileList;

		}



		// 返回最终获取到的文件夹列表

		public string[] GetAllDirs()

		{

			// Same trimming and split as GetAllFiles, except that an empty builder is still split
			// and yields one "" element instead of an empty array.
			string[] dirlist;



			try

			{

				if (this.m_sbDirectoryResult.Length > 0)

				{

					this.m_sbDirectoryResult.Remove(this.m_sbDirectoryResult.ToString().LastIndexOf('\n'), 1);

				}



				dirlist = this.m_sbDirectoryResult.ToString().Split('\n');

			}

			catch (Exception ex)

			{

				Log.WriteLog("FTPLib", Level.Info, "GetAllDirs error: " + ex.Message);

				dirlist = null;

			}

			return dirlist;

		}



		// Return true if File exists on Remote Server 

		public bool getFileExists(String fileName)

		{

			// Lists the given name and looks only at the first returned line: it must start with
			// '-', so directories give false, and its name, taken as in ParsePath, must equal the
			// part of fileName after the last backslash. Each call costs one PASV and LIST
			// exchange; any exception gives false.
			try

			{

				String[] fileList = getFileList(fileName);



				if (fileList == null)

				{

					Log.WriteLog("FTPLib", Level.Info, "getFileExists cannot find such file:" + fileName);

					return false;

				}



				if (fileList[0].Equals(""))

				{

					return false;

				}



				Log.WriteLog("FTPLib", Level.Info, "getFileExists:" + fileList[0]);



				if (fileList[0].Substring(0, 1).Equals("-"))

				{

					int crlfIx = fileList[0].IndexOf('\r');



					int nPosIx = 0;

					int nSpaceCount = 0;



					string[] arr;

					char[] seps = { ' ', '\r' };

					arr = fileList[0].Split(seps);



					foreach (string blk in arr)

					{

						nPosIx += blk.Length + 1;

						if (blk != "")

						{

							nSpaceCount++;

						}

						if (nSpaceCount == 8)

						{

							break;

						}

					}



					String name = fileList[0].Substring(nPosIx, crlfIx - nPosIx);



					// For "dir\\a.txt" this compares against "a.txt"; a name with no backslash is
					// used whole, since LastIndexOf returns -1 and the substring starts at 0.
					String verifiedName = fileName.Substring(fileName.LastIndexOf("\\") + 1);



					if (name.Equals(verifiedName))

					{

						Log.WriteLog("FTPLib", Level.Info, "file: " + fileName + " exists.");

						return true;

					}

				}



				return false;

			}

			catch (Exception ex)

			{

				Log.WriteLog("FTPLib", Level.Info, "getFileExists occurs exception:" + ex.Message);

			}



			return false;

		} // getFileExists



		public bool FileExists(string fileName)

		{

			// Searches only the results of the last TraverseFTP with an exact, case-sensitive
			// match on the backslash-joined path; the server is not contacted.
			foreach (string str in m_arrayFileList)

			{

				if (str.Equals(fileName)) return true;

			}

			return false;

		}



		public bool FolderExists(string folderName)

		{

			foreach (string str in m_arrayFolderList)

			{

				if (str.Equals(folderName)) return true;

			}

			return false;

		}



		public void AddFolderToList(string folderName)

		{

			// Adds only names not already listed; m_sbDirectoryResult is left unchanged.
			bool bExists = false;

			foreach (string str in m_arrayFolderList)

			{

				if (folderName.Equals(str))

				{

					bExists = true;

					break;

				}

			}



			if (!bExists)

			{

				m_arrayFolderList.Add(folderName);

			}

		}



		// Returns length of file on server or -1 if not found 

		public Int64 getFileSize(String fileName)

		{

			// Lists the name and parses the fifth non-empty field of the first line as the size,
			// e.g. 42 in "-rw-r--r-- 1 u g 42 Jan 1 10:00 a.txt\r". The type character is not
			// checked, so a directory line also yields its size field. Returns -1 on login
			// failure, an empty listing, or when the field is not a number, because the failed
			// conversion is caught before fileSize is assigned.
			Int64 fileSize = -1;



			try

			{

				String[] fileList = getFileList(fileName);

				if (fileList == null)

				{

					Log.WriteLog("FTPLib", Level.Info, "getFileSize cannot find such file:" + fileName);

					return fileSize;

				}

				if (fileList[0].Equals(""))

				{

					return fileSize;

				}



				Log.WriteLog("FTPLib", Level.Info, "getFileSize:" + fileList[0]);



				char[] split = new char[] { ' ', '\r' };

				string[] arr = fileList[0].Split(split);



				int crlfIx = fileList[0].IndexOf('\r');



				int nPosIx = 0;

				int nSpaceCount = 0;



				foreach (string blk in arr)

				{

					nPosIx += blk.Length + 1;

					if (blk != "")

					{

						nSpaceCount++;



						if (nSpaceCount == 5)

						{

							fileSize = Convert.ToInt64(blk);

						}

					}

					if (nSpaceCount == 8)

					{

						break;

					}

				}



				String name = fileList[0].Substring(nPosIx, crlfIx - nPosIx);

			}

			catch (Exception ex)

			{

				Log.WriteLog("FTPLib", Level.Info, "getFileSize occurs exception:" + ex.Message);

			}



			return fileSize;

		} // getFileSize



		public DateTime GetFileTimestamp(string fileName)

		{

			// Uses MDTM and reads a 213 reply of the form "213 YYYYMMDDhhmmss": characters 4-7 are
			// the year, then two digits each for month, day, hour, minute and second, returned as
			// UTC. Extra fractional digits after the fourteenth are ignored. Any failure returns
			// 1/1/0001. The parsing is not guarded, so a short or non-numeric 213 reply throws to
			// the caller.
			if (!logined)

			{

				login();

				if (!logined)

				{

					return new DateTime(1, 1, 1);

				}

			}



			if (!sendCommand("MDTM " + fileName))

			{

				Log.WriteLog("FTPLib", Level.Info, "GetFileTimestamp, sendCommand MDTM failed");

				return new DateTime(1, 1, 1);

			}



			if (retValue == 213)

			{

				Log.WriteLog("FTPLib", Level.Info, "GetFileTimestamp, get time: " + reply.Substring(4));

				return new DateTime(int.Parse(reply.Substring(4, 4)),//year 

					int.Parse(reply.Substring(8, 2)),//month 

					int.Parse(reply.Substring(10, 2)),//day 

					int.Parse(reply.Substring(12, 2)),//hour 

					int.Parse(reply.Substring(14, 2)),//minute 

					int.Parse(reply.Substring(16, 2)),//second 

					DateTimeKind.Utc);

			}

			Log.WriteLog("FTPLib", Level.Info, "GetFileTimestamp, return value failed: " + retValue);

			return new DateTime(1, 1, 1);

		} // GetFileTimestamp



		// Login to the remote server 

		public void login()

		{

			// Login with bSendFinishMode false, so a successful login also changes to remotePath.
			Login(false);

		}



		/// <summary>
		/// Opens the control connection and authenticates in a fixed order: 220 greeting, USER
		/// answered by 331 (password wanted) or 230 (already in), PASS only after 331 and answered
		/// by 230 or 202, then logined is set and, unless bSendFinishMode, CWD to remotePath.
		/// Nothing is thrown on failure; callers test logined afterwards. A failed CWD closes the
		/// connection, so logined ends up false again.
		/// </summary>
		public void Login(bool bSendFinishMode)

		{

			// Create socket and connect 



			clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);



			//when pc want to initialize a TCP connection with device, device can not response 

			//(something wrong with my device) , pc will wait for 60s to timeout.

			//this will mistakenly blocks pc to report "pc is busy" 

			//temporatily we set keepalive option to tell tcp wait less time to time out 



			clientSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);



			// Builds the 12-byte keep-alive block of three 4-byte unsigned values: enabled = 1,
			// 5000 ms of idle time before the first probe, and 3000 ms between probes.
			uint dummy = 0;

			byte[] inOptionValues = new byte[System.Runtime.InteropServices.Marshal.SizeOf(dummy) * 3];

			BitConverter.GetBytes((uint)1).CopyTo(inOptionValues, 0);

			BitConverter.GetBytes((uint)5000).CopyTo(inOptionValues, System.Runtime.InteropServices.Marshal.SizeOf(dummy));

			BitConverter.GetBytes((uint)3000).CopyTo(inOptionValues, System.Runtime.InteropServices.Marshal.SizeOf(dummy) * 2);

			clientSocket.IOControl(IOControlCode.KeepAliveValues, inOptionValues, null);



			string serverIP = remoteHost;

			int port = remotePort;



			// With adb, a local port from ADBParser.FindLocalPort is forwarded to remotePort on
			// the device, and the connection goes to remoteHost at that local port instead of
			// remotePort.
			if (!string.IsNullOrEmpty(adbDeviceSerialNumber))

			{

				//setup adb forward

				port = Convert.ToInt32(ADBParser.FindLocalPort());

				ADBParser.SetADBForward(ADBParser.ADBForwardAction.FORWARD, adbDeviceSerialNumber, port.ToString(), remotePort.ToString());

				Log.WriteLog("FTPLib", Level.Info, "Assign new port for clientSocket: " + port.ToString());

			}



			// IPAddress.Parse throws for a host name or bad text; this happens before the try, so
			// the exception reaches the caller.
			IPEndPoint IPE = new IPEndPoint(IPAddress.Parse(serverIP), port);



			try

			{

				Log.WriteLog("FTPLib", Level.Info, MethodBase.GetCurrentMethod().Name + ", Try to log on to the remote server");

				clientSocket.Connect(IPE);

			}

			catch (Exception ex)

			{

				Log.WriteLog("FTPLib", Level.Info, "Couldn't connect to remote server: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace + "\r\nInnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "NONE") + "\r\nInnerStackTrace: " + (ex.InnerException != null ? ex.InnerException.StackTrace : "NONE"));

				cleanup();



				return;  //login failed returned 

			}



			// Reading the greeting first keeps replies in step, so the next reply read belongs to
			// USER.
			readReply();



			if (retValue != 220)

			{

				close();

				Log.WriteLog("FTPLib", Level.Info, "login, socket connect returns failed: " + reply);



				return; //login failed returned 

			}



			Log.WriteLog("FTPLib", Level.Info, "login, reply: " + reply);



			// Send user name 

			if (!sendCommand("USER " + remoteUser))

			{

				Log.WriteLog("FTPLib", Level.Info, "login, sendCommand USER failed");



				return; //login failed returned 

			}



			if (retValue != 331 && retValue != 230)

			{

				cleanup();

				Log.WriteLog("FTPLib", Level.Info, "login, sendCommand USER returns failed: " + reply);



				return; //login failed returned 

			}



			// Skipped when USER was answered with 230, meaning no password is needed.
			if (retValue != 230)

			{

				// Send Password 

				if (!sendCommand("PASS " + remotePass))

				{

					Log.WriteLog("FTPLib", Level.Info, "login, sendCommand PASS failed");



					return; //login failed returned 

				}



				if (retValue != 230 && retValue != 202)

				{

					cleanup();

					Log.WriteLog("FTPLib", Level.Info, "login, sendCommand PASS returns failed: " + reply);



					return; //login failed returned 

				}

			}



			logined = true;



			Log.WriteLog("FTPLib", Level.Info, "login successfully");



			// SendFinish passes true, so its session stays in the login directory.
			if (!bSendFinishMode)

			{

				// Change directory

				bool bResult = chdir(remotePath);

				if (!bResult)

				{

					Log.WriteLog("FTPLib", Level.Info, "Fail to chdir to " + remotePath);

					// close clears logined, so callers that just logged in see failure.
					close();

				}

			}

		} // login



		// Set transfer mode 

		public void setBinaryMode(bool mode)

		{

			// true denotes binary mode, false denotes ascii mode 

			if (mode)

				sendCommand("TYPE I");

			else

				sendCommand("TYPE A");



			// A reply other than 200 is only logged; the transfer that called this goes on
			// regardless.
			if (retValue != 200)

			{

				Log.WriteLog("FTPLib", Level.Info, "setBinaryMode, return " + reply);

			}

		} // setBinaryMode 



		// Download a file from remote server 

		public void Download(String remFileName)

		{

			// An empty local name makes download write to remFileName relative to the process's
			// current directory.
			download(remFileName, "", false);

		}



		public void download(String remFileName, bool resume)

		{

			download(remFileName, "", resume);

		}



		public bool Download(String locFileName, string remFileName)

		{

			// Here locFileName is a folder. The target is folder + "\" + remFileName and is
			// refused, before any server contact, when it resolves outside the folder: with folder
			// C:\dl and remFileName ..\x.bin the path resolves to C:\x.bin and the call returns
			// false.
			string localPath = locFileName + "\\" + remFileName;



			if (!IsInsideFolder(locFileName, localPath))

			{

				Log.WriteLog("FTPLib", Level.Info, "Download, local path is outside of " + locFileName + ": " + remFileName);

				return false;

			}



			return download(remFileName, localPath, false);

		}



		private static bool IsInsideFolder(string baseFolder, string path)

		{

			// The base gets a trailing backslash before normalising, so C:\dl does not count as
			// containing C:\dl2\f; the comparison ignores case. Paths that GetFullPath rejects
			// count as outside.
			try

			{

				string baseFull = Path.GetFullPath(baseFolder + "\\");

				string fullPath = Path.GetFullPath(path);

				return fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);

			}

			catch (Exception ex)

			{

				Log.WriteLog("FTPLib", Level.Info, "IsInsideFolder, exception: " + ex.Message);

				return false;

			}

		}



		// Download a file from remote server 

		public bool download(String remFileName, String locFileName, bool resume)

		{

			// Order: log in, binary mode, PASV data socket, delete any existing local file, create
			// it, RETR expecting 150 or 125, receive until the server closes the data connection,
			// close the file and data socket, then expect 226 or 250. Returns false on any
			// failure; a partial file is deleted when receiving fails or an exception escapes.
			bool bRet = true;



			if (!logined)

			{

				login();

				if (!logined)

				{

					return false; //login failed returned 

				}

			}



			setBinaryMode(true);



			if (locFileName.Equals(""))

			{

				locFileName = remFileName;

			}



			cSocket = createDataSocket();



			if (cSocket == null)

			{

				return false; //create data socket failed returned 

			}



			// Deleting first means a failed download never leaves the older copy in place.
			if (File.Exists(locFileName))

			{

				File.Delete(locFileName);

			}



			FileStream output = null;



			try

			{

				output = File.Open(locFileName, FileMode.Create, FileAccess.Write);

			}

			catch (Exception ex)

			{

				Log.WriteLog("FTPLib", Level.Info, "download, open file exception: " + ex.Message);



				if (cSocket.Connected)

				{

					closeDataSocket();

					return false; //open local file failed, at this point returned 

				}



				if (!readReply())

				{

					Log.WriteLog("FTPLib", Level.Info, "download, readReply failed");

					return false; //open local file failed, at this point returned 

				}



				if (retValue != 226 && retValue != 250)

				{

					Log.WriteLog("FTPLib", Level.Info, "download, readReply returns failed: " + reply);

					return false; //open local file failed, at this point returned 

				}



				return false; //open local file failed, at this point returned 

			}



			try

			{

				long offset = 0;



				if (resume)

				{

					offset = output.Length;



					if (offset > 0)

					{

						if (!sendCommand("REST " + offset))

						{

							Log.WriteLog("FTPLib", Level.Info, "download, sendCommand REST failed");

							return false; //rest suport command failed, at this point returned 

						}



						if (retValue != 350)

						{

							Log.WriteLog("FTPLib", Level.Info, "download, sendCommand REST returns failed: " + reply);

							offset = 0;

							//intentail fail behviour, and then we can go ahead standard file transfer progress 

						}

					}



					if (offset > 0)

					{

						output.Seek(offset, SeekOrigin.Begin);

					}

				}



				// 150 or 125 only announces the transfer; the final 226 or 250 is read after the
				// data loop.
				if (!sendCommand("RETR " + remFileName))

				{

					Log.WriteLog("FTPLib", Level.Info, "download, sendCommand RETR failed");

					output.Close();

					if (cSocket.Connected)

					{

						closeDataSocket();

					}

					return false; //retr command failed, at this  point returned 

				}



				if ((retValue != 150) && (retValue != 125))

				{

					Log.WriteLog("FTPLib", Level.Info, "download, sendCommand RETR returns failed: " + reply);

					output.Close();

					if (cSocket.Connected)

					{

						closeDataSocket();

					}

					return false; //retr command failed, at this  point returned 

				}



				try

				{

					DateTime dtStart = DateTime.Now;



					long totalBytesdownloaded = 0;



					// Each pass writes at most BLOCK_SIZE bytes and raises a progress event; the
					// last pass receives 0, writes nothing and ends the loop.
					do

					{

						bytes = cSocket.Receive(buffer, buffer.Length, 0);

						output.Write(buffer, 0, bytes);

						totalBytesdownloaded += bytes;



						Log.WriteLog("FTPLib", Level.Info, "download " + locFileName + " " + totalBytesdownloaded + "/" + output.Length);



						if (ReportProgressStatus != null)

						{

							ReportProgressStatus(EventOwnerObject, new ReportProgressStatusEventArgs(FTPStage.Download, totalBytesdownloaded, output.Length));

						}

					}

					while (bytes > 0);



					DateTime dtEnd = DateTime.Now;



					// The speed is a double division, so a zero elapsed time prints Infinity or
					// NaN instead of throwing.
					Log.WriteLog("FTPLib", Level.Info, "download complete, Spend Time:" + (dtEnd - dtStart).TotalSeconds.ToString() + " seconds , speed:" + (output.Length / (dtEnd - dtStart).TotalSeconds).ToString("F2") + " bytes/second");

				}

				catch (SocketException ex)

				{

					// The error is only recorded so that the data socket is still closed and the
					// completion reply still read, keeping the control replies in step.
					bRet = false;

					Log.WriteLog("FTPLib", Level.Info, "download, SocketException: " + ex.Message);

				}



				output.Close();



				if (!bRet)

				{

					File.Delete(locFileName);

				}



				if (cSocket.Connected)

				{

					closeDataSocket();

				}



				// A failed read or a code other than 226 or 250 returns false even when every byte
				// arrived; the local file is kept in that case.
				if (!readReply())

				{

					Log.WriteLog("FTPLib", Level.Info, "download, readReply failed");

					return false; //readReply failed 

				}



				if (retValue != 226 && retValue != 250)

				{

					Log.WriteLog("FTPLib", Level.Info, "download, readReply returns failed: " + reply);

					return false; //readReply failed 

				}



				return bRet;

			}

			catch (Exception ex)

			{

				if (output != null)

				{

					output.Close();

				}



				File.Delete(locFileName);

				Log.WriteLog("FTPLib", Level.Info, "download, Exception: " + ex.Message);

				return false;

			}

		} // download 



		// Upload a file 

		public UpdateError Upload(String locFileName, String remFileName)

		{

			// Upload without resume, which always starts at offset 0.
			return upload(locFileName, remFileName, false);

		}



		public UpdateError upload(String locFileName, String remFileName, bool resume)

		{

			// Order: log in, PASV data socket, ASS space check, optional resume offset, optional
			// REST, STOR expecting 125 or 150, send the file in chunks, close the data socket,
			// then expect 226 or 250. A 550 completion maps to NoPriorityAccess, other failures to
			// GeneralError, and the remote file is deleted when opening the local file or sending
			// fails.
			UpdateError updaterError = UpdateError.Success;



			if (!logined)

			{

				login();

				if (!logined)

				{

					return UpdateError.GeneralError; //login failed returned 

				}

			}



			cSocket = createDataSocket();



			if (cSocket == null)

			{

				return UpdateError.GeneralError; //create data socket failed returned 

			}



			// ASS runs on the control connection while the PASV data socket opened just before is
			// still waiting.
			getAvailableStorageSize();



			if (lAvailableStorageSize != -1)

			{

				if (lAvailableStorageSize == 0)

				{

					return UpdateError.GeneralError;

				}



				Log.WriteLog("FTPLib", Level.Info, "locFileName = " + locFileName);



				FileInfo FileInfo = new FileInfo(locFileName);

				Int64 localFileSize = FileInfo.Length;

				Log.WriteLog("FTPLib", Level.Info, "localFileSize = " + localFileSize);



				// With 1000 bytes free and a 1500-byte file the upload is refused with
				// InsufficientMemoryError; with 1500 free it goes ahead.
				if (lAvailableStorageSize < localFileSize)

				{

					return UpdateError.InsufficientMemoryError;

				}

			}

			long offset = 0;



			if (resume)

			{

				// The open data socket is closed first because getFileSize runs its own PASV and
				// LIST, and a fresh data socket for STOR is opened afterwards.
				closeDataSocket();

				try

				{

					setBinaryMode(true);

					// The remote size becomes the resume offset, so only the bytes past it are
					// sent.
					offset = getFileSize(remFileName);

				}

				catch (Exception)

				{

					offset = 0;

				}

				// Non-null only when getFileSize's listing stopped before closing its own data
				// socket.
				if (cSocket != null)

				{

					closeDataSocket();

				}

				cSocket = createDataSocket();

				if (cSocket == null)

				{

					return UpdateError.GeneralError; //create data socket failed returned 

				}

			}



			if (offset > 0)

			{

				if (!sendCommand("REST " + offset))

				{

					Log.WriteLog("FTPLib", Level.Info, "upload, sendCommand REST failed");

					return UpdateError.GeneralError; //rest suport command failed, at this point returned 

				}



				// A code other than 350 means the server will not resume; the offset is reset to 0
				// so the full file is sent.
				if (retValue != 350)

				{

					Log.WriteLog("FTPLib", Level.Info, "upload, sendCommand REST returns failed: " + reply);

					offset = 0;

					//intentail fail behviour, and then we can go ahead standard file transfer progress 

				}

			}



			if (!sendCommand("STOR " + remFileName))

			{

				Log.WriteLog("FTPLib", Level.Info, "upload, sendCommand STOR failed");

				return UpdateError.GeneralError; //store cmd failed, at this point returned 

			}



			if ((retValue != 125) && (retValue != 150))

			{

				Log.WriteLog("FTPLib", Level.Info, "upload, sendCommand STOR returns failed: " + reply);

				return UpdateError.GeneralError; //store cmd failed, at this point returned 

			}

			FileStream input = null;



			try

			{

				// FileShare.Read lets other readers open the file while it is being uploaded.
				input = File.Open(locFileName, FileMode.Open, FileAccess.Read, FileShare.Read);

			}

			catch (Exception ex)

			{

				Log.WriteLog("FTPLib", Level.Info, "upload, open file exception: " + ex.Message);



				if (cSocket.Connected)

				{

					closeDataSocket();

				}



				//close PASV

				if (!readReply())

				{

					Log.WriteLog("FTPLib", Level.Info, "upload, close PASV failed");

					return UpdateError.GeneralError;  //open local file failed, at this point returned 

				}



				if (retValue != 226 && retValue != 250)

				{

					Log.WriteLog("FTPLib", Level.Info, "upload, close PASV returns failed: " + reply);

					return UpdateError.GeneralError;  //open local file failed, at this point returned 

				}



				// STOR has already created the remote file, so it is removed when the local file
				// cannot be read.
				deleteRemoteFile(remFileName);



				return UpdateError.GeneralError; //open local file failed, at this point returned 

			}



			try

			{

				if (offset != 0)

				{

					input.Seek(offset, SeekOrigin.Begin);

				}



				try

				{

					DateTime dtStart = DateTime.Now;



					long totalBytesUploaded = 0;



					// Each chunk is followed by a 500 ms pause, so with full 524287-byte chunks
					// throughput stays near 1048574 bytes per second or less.
					while ((bytes = input.Read(buffer, 0, buffer.Length)) > 0)

					{

						cSocket.Send(buffer, bytes, 0);

						totalBytesUploaded += bytes;



						Log.WriteLog("FTPLib", Level.Info, "upload " + locFileName + " " + totalBytesUploaded + "/" + input.Length);



						if (ReportProgressStatus != null)

						{

							ReportProgressStatus(EventOwnerObject, new ReportProgressStatusEventArgs(FTPStage.Upload, totalBytesUploaded, input.Length));

						}



						mysleep(500);



						// The running count is zeroed here, so after the first collection
						// CurrentLength in progress events restarts from 0. With full chunks the
						// first reset comes after 2049 chunks, since 2048 × 524287 = 1073739776 is
						// still below 1073741824.
						if (totalBytesUploaded > DO_GC_AFTER_PACKETS_SENT)

						{

							GC.Collect();



							Log.WriteLog("FTPLib", Level.Info, "upload, before get total memory");



							// GetTotalMemory(true) waits for a full collection before measuring.
							long totalMemoryBeforeGC = GC.GetTotalMemory(true);



							Log.WriteLog("FTPLib", Level.Info, "upload, gc collect when send " + totalBytesUploaded + " bytes, total memory: " + totalMemoryBeforeGC + " bytes");



							totalBytesUploaded = 0;

						}

					}



					DateTime dtEnd = DateTime.Now;



					// The speed uses the whole file length even when a resume skipped the first
					// part.
					Log.WriteLog("FTPLib", Level.Info, "upload complete, Spend Time:" + (dtEnd - dtStart).TotalSeconds.ToString() + " seconds , speed:" + (input.Length / (dtEnd - dtStart).TotalSeconds).ToString("F2") + " bytes/second");

				}

				catch (SocketException ex)

				{

					updaterError = UpdateError.GeneralError;

					Log.WriteLog("FTPLib", Level.Info, "upload, SocketException: " + ex.Message);

				}



				input.Close();



				if (cSocket.Connected)

				{

					closeDataSocket();

				}



				if (!readReply())

				{

					Log.WriteLog("FTPLib", Level.Info, "upload, close PASV failed");

					return UpdateError.GeneralError; //readReply failed 

				}



				if (retValue != 226 && retValue != 250)

				{

					Log.WriteLog("FTPLib", Level.Info, "upload, close PASV returns failed: " + reply);

					// 550 is reported as NoPriorityAccess instead of a general error.
					if (retValue == 550)

					{

						return UpdateError.NoPriorityAccess;

					}

					else

					{

						return UpdateError.GeneralError; //readReply failed 

					}

				}



				// The transfer broke even though the server confirmed completion, so the partial
				// remote file is removed.
				if (updaterError == UpdateError.GeneralError)

				{

					//clear the remote temp file 

					deleteRemoteFile(remFileName);

				}



				return updaterError;

			}

			catch (Exception ex)

			{

				if (cSocket.Connected)

				{

					closeDataSocket();

				}



				if (input != null)

				{

					input.Close();

				}



				//clear the remote temp file 

				deleteRemoteFile(remFileName);



				Log.WriteLog("FTPLib", Level.Info, "upload, exception: " + ex.Message);

				return UpdateError.GeneralError;

			}

		} // upload 



		// Delete file from remote server 

		public bool deleteRemoteFile(string fileName)

		{

			// Runs getFileExists first, which costs one LIST exchange, and treats an already
			// missing file as success; DELE succeeds on 226 or 250.
			if (!logined)

			{

				login();

				if (!logined)

				{

					return false; //login failed returned 

				}

			}



			if (!getFileExists(fileName))

			{

				Log.WriteLog("FTPLib", Level.Info, "deleteRemoteFile, " + fileName + " does not exist anymore");

				return true;

			}



			if (!sendCommand("DELE " + fileName))

			{

				Log.WriteLog("FTPLib", Level.Info, "deleteRemoteFile, sendCommand DELE failed");

				return false; //del cmd failed, at this point returned 

			}



			if (retValue != 226 && retValue != 250)

			{

				Log.WriteLog("FTPLib", Level.Info, "deleteRemoteFile, sendCommand DELE returns failed: " + reply);

				return false; //del cmd failed, at this point returned 

			}



			return true;

		} // deleteRemoteFile 



		// Delete file list from remote server 

		public bool deleteRemoteFileList(string listFileName)

		{

			// Sends DELELIST with a single file-name argument and no existence check; success is
			// 226 or 250.
			if (!logined)

			{

				login();

				if (!logined)

				{

					return false; //login failed returned 

				}

			}



			if (!sendCommand("DELELIST " + listFileName))

			{

				Log.WriteLog("FTPLib", Level.Info, "deleteRemoteFileList, sendCommand DELELIST failed");

				return false; //dellist cmd failed, at this point returned 

			}



			if (retValue != 226 && retValue != 250)

			{

				Log.WriteLog("FTPLib", Level.Info, "deleteRemoteFileList, sendCommand DELELIST returns failed: " + reply);

				return false; //dellist cmd failed, at this point returned 

			}



			return true;

		} // deleteRemoteFileList 



		// Rename file on remote server 

		public bool renameRemoteFile(string oldFileName, string newFileName)

		{

			// Two steps on the control connection: RNFR must return 350 (awaiting the new name)
			// before RNTO is sent, and RNTO must return 226 or 250.
			if (!logined)

			{

				login();

				if (!logined)

				{

					return false; //login failed returned 

				}

			}



			if (!sendCommand("RNFR " + oldFileName))

			{

				Log.WriteLog("FTPLib", Level.Info, "renameRemoteFile, sendCommand RNFR failed");

				return false; //RNFR cmd failed, at this point returned 

			}



			if (retValue != 350)

			{

				Log.WriteLog("FTPLib", Level.Info, "renameRemoteFile, sendCommand RNFR returns failed: " + reply);

				return false; //RNFR cmd failed, at this point returned 

			}



			if (!sendCommand("RNTO " + newFileName))

			{

				Log.WriteLog("FTPLib", Level.Info, "renameRemoteFile, sendCommand RNTO failed");

				return false; //RNTO cmd failed, at this point returned 

			}



			if (retValue != 226 && retValue != 250)

			{

				Log.WriteLog("FTPLib", Level.Info, "renameRemoteFile, sendCommand RNTO returns failed: " + reply);

				return false; //RNTO cmd failed, at this point returned 

			}



			return true;

		} // renameRemoteFile 



		// Create a directory on remote server 

		public bool MakeDir(string dirName)

		{

			// 550 is accepted as success alongside 250 and 257, so an existing directory, or any
			// other 550 refusal, returns true.
			if (!logined)

			{

				login();

				if (!logined)

				{

					return false; //login failed returned 

				}

			}



			if (!sendCommand("MKD " + dirName))

			{

				Log.WriteLog("FTPLib", Level.Info, "MakeDir, sendCommand MKD failed");

				return false; //mkdir cmd failed, at this point returned 

			}



			if (retValue != 250 && retValue != 550 && retValue != 257)

			{

				Log.WriteLog("FTPLib", Level.Info, "MakeDir, sendCommand MKD returns failed:" + reply);

				return false; //mkdir cmd failed, at this point returned 

			}



			return true;

		} // mkdir 



		// Delete directory 

		public bool rmdir(string dirName)

		{

			if (!logined)

			{

				login();

				if (!logined)

				{

					return false; //login failed returned 

				}

			}



			if (!sendCommand("RMD " + dirName))

			{

				Log.WriteLog("FTPLib", Level.Info, "rmdir, sendCommand RMD failed");

				return false; //rmdir cmd failed, at this point returned 

			}



			if (retValue != 226 && retValue != 250)

			{

				Log.WriteLog("FTPLib", Level.Info, "rmdir, sendCommand RMD returns failed: " + reply);

				return false; //rmdir cmd failed, at this point returned 

			}



			return true;

		} // rmdir 



		// Change to remote server directory 

		public bool chdir(string dirName)

		{

			// "." returns true at once, without logging in or sending CWD.
			Log.WriteLog("FTPLib", Level.Info, "chdir, try to change directory to " + dirName);



			if (dirName.Equals("."))

			{

				return true;

			}



			if (!logined)

			{

				login();

				if (!logined)

				{

					return false; //login failed returned 

				}

			}



			if (!sendCommand("CWD " + dirName))

			{

				Log.WriteLog("FTPLib", Level.Info, "chdir, sendCommand CWD failed");

				return false; //chDir cmd failed, at this point returned 

			}



			if (retValue != 226 && retValue != 250)

			{

				Log.WriteLog("FTPLib", Level.Info, "chdir, sendCommand CWD returns failed: " + reply);

				return false; //chDir cmd failed, at this point returned 

			}



			// The new directory is stored as remotePath, so a later login changes to it again.
			remotePath = dirName;

			return true;

		} // chdir 



		// Close FTP connection 

		public void close()

		{

			// Closes the data socket, if any, then the control socket through cleanup, which also
			// clears logined; no QUIT is sent. An exception while closing the data socket is
			// logged and the socket dropped so cleanup still runs.
			try

			{

				if (cSocket != null)

				{

					closeDataSocket();

				}

			}

			catch (Exception ex)

			{

				Log.WriteLog("FTPLib", Level.Info, MethodBase.GetCurrentMethod().Name + ", get Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace + "\r\nInnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "") + "\r\nInnerStackTrace: " + (ex.InnerException != null ? ex.InnerException.StackTrace : ""));

				cSocket = null;

			}



			cleanup();



		} // close 



		// Specify the debug mode 

		public void setDebug(bool debug)

		{

			this.debug = debug;

		} // setDebug 



		// Read the return value and message returned from FTP server 

		private bool readReply()

		{

			// Clears mes and retValue, takes the next final reply line, and parses its first three
			// characters, so "227 Entering Passive Mode (...)" gives 227. An empty reply or a
			// non-numeric prefix returns false with retValue left at 0.
			try

			{

				mes = "";

				retValue = 0;

				reply = readLine();



				if (reply.Equals(string.Empty))

				{

					return false;

				}



				retValue = Int32.Parse(reply.Substring(0, 3));

				return true;

			}

			catch (Exception ex)

			{

				Log.WriteLog("FTPLib", Level.Info, "readReply exception: " + ex.Message);

				return false;

			}

		}



		/// <summary>
		/// logined is cleared first so it is false even if closing throws. The adb forward is
		/// removed by the control socket's remote port, which is the forwarded local port it
		/// connected to.
		/// </summary>
		public void cleanup()

		{

			try

			{

				logined = false;



				if (clientSocket != null)

				{

					if (!string.IsNullOrEmpty(adbDeviceSerialNumber))

					{

						ADBParser.SetADBForward(ADBParser.ADBForwardAction.REMOVE, adbDeviceSerialNumber, ((IPEndPoint)(clientSocket.RemoteEndPoint)).Port.ToString(), remotePort.ToString());

					}

					clientSocket.Close();

					clientSocket = null;

				}

			}

			catch (Exception ex)

			{

				Log.WriteLog("FTPLib", Level.Info, MethodBase.GetCurrentMethod().Name + ", get Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace + "\r\nInnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "") + "\r\nInnerStackTrace: " + (ex.InnerException != null ? ex.InnerException.StackTrace : ""));

				clientSocket = null;

			}

		}



		/// <summary>
		/// Fills mesCache from the socket only when it is empty, receiving until a chunk is shorter
		/// than the buffer, then returns the first cached line. One receive of "150 Opening\r\n226
		/// Done\r\n" caches both lines, returns the 150 line and keeps the 226 line for the next
		/// readReply. Lines whose fourth character is not a space, such as "220-" continuation
		/// lines, are dropped and reading continues, so only final lines of multi-line replies are
		/// returned. Returns "" when the received text is blank, including a closed connection.
		/// </summary>
		private String readLine()

		{

			while (mesCache.Count <= 0)

			{

				Log.WriteLog("FTPLib", Level.Info, "Start receiving...");

				bytes = clientSocket.Receive(buffer, buffer.Length, 0);

				mes += UTF8.GetString(buffer, 0, bytes);

				Log.WriteLog("FTPLib", Level.Info, "Received: " + mes);



				if (mes.Trim().Equals(""))

				{

					Log.WriteLog("FTPLib", Level.Info, "readLine, get empty string returned");

					return string.Empty; //received empty string 

				}



				if (bytes < buffer.Length) //received data fully in buffer 

					break;

			}

			mesCache.AddRange(mes.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));

			Log.WriteLog("FTPLib", Level.Info, "mesCache count = " + mesCache.Count.ToString());



			mes = mesCache[0];

			mesCache.RemoveAt(0);



			Log.WriteLog("FTPLib", Level.Info, "Get mes = " + mes);



			// A line shorter than four characters makes Substring throw; readReply catches it and
			// reports failure.
			if (!mes.Substring(3, 1).Equals(" "))

			{

				mes = "";

				return readLine();

			}



			return mes;

		} // readLine 



		/// <summary>
		/// Sends the MTST command and cuts the reply at double quotes; every piece starting with
		/// "/mnt" has its slashes turned into backslashes and its first four characters removed, so
		/// "/mnt/sdcard" becomes "\sdcard". paths is replaced only on success.
		/// </summary>
		public bool QueryStoragePath(ref string[] paths)

		{

			if (!logined)

			{

				login();



				if (!logined)

				{

					return false;

				}

			}



			if (!sendCommand("MTST"))

			{

				Log.WriteLog("FTPLib", Level.Info, "sendcommad MTST failed");

				return false;

			}



			if (retValue != 226 && retValue != 250)

			{

				Log.WriteLog("FTPLib", Level.Info, "QueryStoragePath, sendCommand MST returns failed: " + reply);

				return false;

			}



			string[] sa = reply.Split(new string[] { "\"" }, StringSplitOptions.RemoveEmptyEntries);



			List<string> lstr = new List<string>();



			foreach (string s in sa)

			{

				if (s.StartsWith("/mnt"))

				{

					lstr.Add(s.Replace("/", "\\").Remove(0, 4));

				}

			}



			paths = new string[lstr.Count];



			Array.Copy(lstr.ToArray(), paths, lstr.Count);



			return true;

		}//end of QueryStoragePath



		/// <summary>
		/// PASS arguments are masked in the log. Any CR or LF is rejected so an argument can never
		/// add a second command line to the control stream. True means a reply was read, not that
		/// the server accepted; callers decide by retValue. A SocketException while sending or
		/// reading returns false.
		/// </summary>
		private bool sendCommand(String command)

		{

			string logCommand = command.StartsWith("PASS ") ? "PASS ****" : command;



			Log.WriteLog("FTPLib", Level.Info, "sendCommand: " + logCommand);



			if (command.IndexOf('\r') >= 0 || command.IndexOf('\n') >= 0)

			{

				Log.WriteLog("FTPLib", Level.Info, "sendCommand, command contains line breaks, rejected");

				return false;

			}



			Byte[] cmdBytes = Encoding.UTF8.GetBytes((command + "\r\n").ToCharArray());



			try

			{

				clientSocket.Send(cmdBytes, cmdBytes.Length, 0);

				if (readReply())

				{

					return true;

				}

				else

				{

					return false;

				}

			}

			catch (SocketException ex)

			{

				Log.WriteLog("FTPLib", Level.Info, "sendCommand " + logCommand + " exception: " + ex.Message);

			}



			return false;

		} // sendCommand 



		/// <summary>
		/// Logs in with bSendFinishMode true, so no CWD is sent, then sends FINISH. Success only
		/// means a reply was read; the connection is closed afterwards either way.
		/// </summary>
		public bool SendFinish()

		{

			bool bIsSucess = false;



			if (!logined)

			{

				Login(true);

			}



			if (logined)

			{

				bIsSucess = sendCommand("FINISH");

				Log.WriteLog("FTPLib", Level.Info, "Send FINISH cmd success");

			}

			else

			{

				Log.WriteLog("FTPLib", Level.Info, "Send FINISH cmd fail");

			}



			close();



			return bIsSucess;

		}//end of SendFinish



		/// <summary>
		/// Same as SendFinish but with INIT and a normal login that also changes to remotePath; the
		/// connection is closed afterwards.
		/// </summary>
		public bool SendInit()

		{

			bool bIsSucess = false;



			if (!logined)

			{

				login();

			}



			if (logined)

			{

				bIsSucess = sendCommand("INIT");

				Log.WriteLog("FTPLib", Level.Info, "Send INIT cmd success");

			}

			else

			{

				Log.WriteLog("FTPLib", Level.Info, "Send INIT cmd fail");

			}



			close();



			return bIsSucess;

		}//end of SendInit



		// Create the data socket 

		private Socket createDataSocket()

		{

			// Sends PASV, expects 227, and reads six comma-separated numbers between the
			// parentheses of the reply: the first four are the IPv4 address and the last two the
			// port, high byte first. Returns null on any failure, with nothing thrown for a
			// malformed reply.
			Log.WriteLog("FTPLib", Level.Info, "createDataSocket, sendCommand PASV");



			if (!sendCommand("PASV"))

			{

				Log.WriteLog("FTPLib", Level.Info, "createDataSocket, sendCommand PASV failed");

				return null; //data connection command failed,at this point return  

			}



			if (retValue != 227)

			{

				Log.WriteLog("FTPLib", Level.Info, "createDataSocket, sendCommand PASV returns failed: " + reply);

				return null;

			}



			int index1 = reply.IndexOf('(');

			int index2 = reply.IndexOf(')');

			string ipData = reply.Substring(index1 + 1, index2 - index1 - 1);



			int[] parts = new int[6];



			int len = ipData.Length;

			int partCount = 0;

			string buf = "";



			// Digits accumulate into buf; a comma or the end of the text finishes a number. Any
			// other character, a space included, rejects the reply. Fewer than six numbers leave
			// the remaining parts at 0.
			for (int i = 0; i < len && partCount < 6; i++)

			{

				char ch = Char.Parse(ipData.Substring(i, 1));



				if (Char.IsDigit(ch))

					buf += ch;

				else if (ch != ',')

				{

					Log.WriteLog("FTPLib", Level.Info, "createDataSocket, Malformed PASV reply: " + reply);

					return null; //malformed PASV reply 

				}



				if (ch == ',' || i + 1 == len)

				{

					try

					{

						parts[partCount++] = Int32.Parse(buf);

						buf = "";

					}

					catch (Exception)

					{

						Log.WriteLog("FTPLib", Level.Info, "createDataSocket, Malformed PASV reply: " + reply);

						return null; //get the exception 

					}

				}

			}



			string ipAdd = parts[0] + "." + parts[1] + "." + parts[2] + "." + parts[3];



			// For "(127,0,0,1,19,137)" the port is 19 × 256 + 137 = 5001.
			DataSocketPort = (parts[4] << 8) + parts[5];



			Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);



			// Same keep-alive settings as the control connection: enabled, 5000 ms idle, 3000 ms
			// between probes.
			s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);



			uint dummy = 0;

			byte[] inOptionValues = new byte[System.Runtime.InteropServices.Marshal.SizeOf(dummy) * 3];

			BitConverter.GetBytes((uint)1).CopyTo(inOptionValues, 0);

			BitConverter.GetBytes((uint)5000).CopyTo(inOptionValues, System.Runtime.InteropServices.Marshal.SizeOf(dummy));

			BitConverter.GetBytes((uint)3000).CopyTo(inOptionValues, System.Runtime.InteropServices.Marshal.SizeOf(dummy) * 2);

			s.IOControl(IOControlCode.KeepAliveValues, inOptionValues, null);



			string serverIP = ipAdd;

			int port = DataSocketPort;



			// With adb, a new local port is forwarded to the server's data port, and
			// DataForwardPort keeps it so closeDataSocket can remove this forward.
			if (!string.IsNullOrEmpty(adbDeviceSerialNumber))

			{

				//setup adb forward

				port = Convert.ToInt32(ADBParser.FindLocalPort());
				DataForwardPort = port;

				ADBParser.SetADBForward(ADBParser.ADBForwardAction.FORWARD, adbDeviceSerialNumber, port.ToString(), DataSocketPort.ToString());

				Log.WriteLog("FTPLib", Level.Info, "Assign new port for dataSocket: " + port.ToString());

			}



			// Connects to the address from the PASV reply, at the forwarded local port when adb is
			// in use.
			IPEndPoint ep = new IPEndPoint(IPAddress.Parse(serverIP), port);



			try

			{

				s.Connect(ep);

			}

			catch (Exception ex)

			{

				Log.WriteLog("FTPLib", Level.Info, "createDataSocket, cannot connect to remote server, exception: " + ex.Message);

				// A null result tells every caller that no data connection exists.
				return null; //sett up connection exception 

			}



			return s; //return socket created 

		} // createDataSocket 



		// Close the data socket 

		private void closeDataSocket()

		{

			// Removes the data forward using the stored DataForwardPort and DataSocketPort pair,
			// then closes and clears cSocket so the next transfer opens a new one.
			Log.WriteLog("FTPLib", Level.Info, "CloseDataSocket");



			if (!string.IsNullOrEmpty(adbDeviceSerialNumber))

			{

				// cSocket must be non-null here.
				ADBParser.SetADBForward(ADBParser.ADBForwardAction.REMOVE, adbDeviceSerialNumber, DataForwardPort.ToString(), DataSocketPort.ToString());

			}

			cSocket.Close();

			cSocket = null;

		}



		/// <summary>
		/// Waits until at least the given time has passed by the wall clock; each pass sleeps the
		/// full amount again, so a sleep that returns slightly early can stretch the total toward
		/// twice the request.
		/// </summary>
		private static void mysleep(int milliseconds)

		{

			DateTime start = DateTime.Now;



			while ((DateTime.Now - start).TotalMilliseconds < milliseconds)

			{

				Thread.Sleep(milliseconds);

			}

		}//end of mysleep

	} // FTPLib class 

} // namespace
