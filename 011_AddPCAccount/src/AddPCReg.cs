/*
 * Replaces one account's list of lowercased addresses under a per-user registry key. The first
 * argument names the account subkey, and the second is a text file with one entry per line. The
 * file is read in full before a named mutex is taken, so other instances of the program wait only
 * for the registry update. Registry errors are swallowed, the mutex is released, and the input
 * file is deleted.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace AddPCAccount
{
    class Program
    {
        // Mutex name for sync.  All instances of this app synchronize with 
        // this name.
        private static String MUTEX_NAME = "MutexPCSyncAccount";
        private static int INFINITE = int.MaxValue;

        static void Main(string[] args)
        {
            // A missing argument or an absent file makes the program exit silently and leaves the
            // file in place.
            if (null == args || 2 != args.Length || String.IsNullOrEmpty(args[0]) || String.IsNullOrEmpty(args[1]) || !System.IO.File.Exists(args[1]))
                return;
        
            String nickname = String.Empty;
            List<String> emailsList = new List<String>();
            StreamReader sr = File.OpenText(args[1]);
            while (null != (nickname = sr.ReadLine()))
            {
                // Blank lines are skipped, and lowercasing makes "Bob@x" and "bob@x" one value
                // name later.
                if(!String.IsNullOrEmpty(nickname))
                    emailsList.Add(nickname.ToLower());
            }
            sr.Close();
        
        	IntPtr handle = new System.IntPtr(0);
	        IntPtr ptrMutex = new System.IntPtr(0);
	        ptrMutex = Win32Calls.CreateMutex(handle, false, MUTEX_NAME);
	        Win32Calls.WaitForSingleObject(ptrMutex, INFINITE);
            try
            {
        	RegistryKey regKeyCU = Registry.CurrentUser;
        	RegistryKey regKeyAcSy = null;
        	RegistryKey regKeyPC = null;
        	
        	regKeyAcSy = regKeyCU.OpenSubKey("Software\\\\Alririo\\\\EvreLin",true);
        	if (null != regKeyAcSy)
        	{
        	    regKeyPC = regKeyAcSy.CreateSubKey("PCEvreLin");
                if (null != regKeyPC)
	        	{
                    try
                    {
                        // Deleting the old subkey first leaves only the new list once it is
                        // written, and any error here is ignored.
                        regKeyPC.DeleteSubKey(args[0], false);
                    }
                    catch (Exception)
                    {
                    }
                    
            		// With an empty list the account subkey stays deleted, so an empty file
            		// removes the account.
            		if( 0 < emailsList.Count)
            		{
            		    RegistryKey emailKey = null;
            		    //create new subkey
            		    emailKey = regKeyPC.CreateSubKey(args[0]);
            		    if (null != emailKey)
	            		{
	                		//write
	                		foreach (String email in emailsList)
	                		{
                		        // Each entry becomes a value name with empty data, so a duplicate
                		        // entry just overwrites the same value.
                		        emailKey.SetValue(email,"");
	                		}
                            emailKey.Flush();
            	            emailKey.Close();
	            		}
            		}
            		regKeyPC.Flush();
            	    regKeyPC.Close();
	            }
                //close
            }
    		if (null != regKeyCU) 
			{
				regKeyCU.Close();
			}
			if (null != regKeyAcSy) 
			{
				regKeyAcSy.Close();
			}
            }
            catch (Exception)
            {
            }
            
            // This runs even after a registry error because those exceptions are caught above.
            Win32Calls.ReleaseMutex(ptrMutex);
	        Win32Calls.CloseHandle(ptrMutex);
            // The input file is deleted whether or not the registry write succeeded.
            File.Delete(args[1]);
        }
    }

}
