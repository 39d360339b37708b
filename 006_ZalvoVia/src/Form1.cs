using System;
using System.Windows.Forms;
using Microsoft.Win32;
using OpenNETCF.Desktop.Communication;
using System.IO;

namespace ZalvoVia
{
    public partial class Form1 : Form
    {
        private RAPI m_rapi = null;

        private System.EventHandler textUpdate = null;
        private System.EventHandler statusUpdate = null;
        private System.EventHandler listBoxUpdate = null;
        internal class TextArgs : System.EventArgs
        {
            public Control Target;
            public string Text;
            public TextArgs(Control target, string text)
            {
                Target = target;
                Text = text;
            }

        }

        internal class StatusArgs : System.EventArgs
        {
            public ToolStripStatusLabel Target;
            public string Text;
            public StatusArgs(ToolStripStatusLabel target, string text)
            {
                Target = target;
                Text = text;
            }
        }

        internal class ListBoxStatusArgs : System.EventArgs
        {
            public ListBox Target;
            public string Text;
            public ListBoxStatusArgs(ListBox target, string text)
            {
                Target = target;
                Text = text;
            }
        }

        private void TextMarshaler(object o, System.EventArgs args)
        {
            TextArgs ta = (TextArgs)args;
            ta.Target.Text = ta.Text;
        }
        private void StatusMarshaler(object o, System.EventArgs args)
        {
            StatusArgs sa = (StatusArgs)args;
            sa.Target.Text = sa.Text;
        }
        private void ListBoxMarshaler(object o, System.EventArgs args)
        {
            ListBoxStatusArgs sa = (ListBoxStatusArgs)args;
            sa.Target.Items.Add(sa.Text);
        }

        public Form1()
        {
            try
            {
                InitializeComponent();

                m_rapi = new RAPI();
                m_rapi.ActiveSync.Active += new ActiveHandler(m_rapi_ActiveSync_Active);
                m_rapi.ActiveSync.Inactive += new InactiveHandler(m_rapi_ActiveSync_Inactive);
                m_rapi.ActiveSync.Error += new ErrorHandler(m_rapi_ActiveSync_Error);

                m_rapi.ActiveSync.Terminated += new TerminatedHandler(m_rapi_ActiveSync_Terminated);
                m_rapi.ActiveSync.Disconnect += new DisconnectHandler(m_rapi_ActiveSync_Disconnect);
                m_rapi.ActiveSync.Listen += new ListenHandler(m_rapi_ActiveSync_Listen);
                m_rapi.ActiveSync.Answer += new AnswerHandler(m_rapi_ActiveSync_Answer);

                textUpdate = new System.EventHandler(TextMarshaler);
                statusUpdate = new System.EventHandler(StatusMarshaler);
                listBoxUpdate = new System.EventHandler(ListBoxMarshaler);
                m_rapi.RAPIConnected += new RAPIConnectedHandler(m_rapi_RAPIConnected);
                m_rapi.RAPIDisconnected += new RAPIConnectedHandler(m_rapi_RAPIDisconnected);

                tryToConnectToMobile();
                if (!m_rapi.Connected)
                {
                    listBox1.Items.Add("m_rapi not connected ... try again");
                    System.Threading.Thread.Sleep(3000);
                    tryToConnectToMobile();
                }

                for (int i = 0; i < 10; i++)
                {
                    if (!m_rapi.Connected)
                    {
                        listBox1.Items.Add("m_rapi not connected ... try again" + i.ToString());
                        System.Threading.Thread.Sleep(6000);
                        tryToConnectToMobile();
                    }
                }

                if (m_rapi.Connected)
                {
                    RegistryKey rk = Registry.CurrentUser;
                    RegistryKey key;
                    string filename = Environment.GetEnvironmentVariable("SYSTEMDRIVE") + Environment.GetEnvironmentVariable("HomePath") + "\\evrelin_google_account.txt";
                    string remote_filename = "evrelin_google_account_" + System.DateTime.Now.Ticks.ToString() + ".txt";
                    try
                    {
                        key = rk.OpenSubKey("Software\\Alririo\\EvreLin\\", true);
                        string isChg = key.GetValue("GoogleAccountChanged").ToString();
                        listBox1.Items.Add("GoogleAccountChanged = " + isChg);
                        if (isChg.ToLower() == "true")
                        {
                            string[] account = (string[])key.GetValue("GoogleAccount");
                            string pairuid = (string)key.GetValue("PAIRUID");
                            FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite);
                            StreamWriter w = new StreamWriter(fs);
                            listBox1.Items.Add("PAIRUID = " + pairuid);
                            foreach (string a in account)
                            {
                                try
                                {
                                    string b = a.Split(new string[] { "@" }, StringSplitOptions.RemoveEmptyEntries)[0].Split(new string[] { "+" }, StringSplitOptions.RemoveEmptyEntries)[0].Replace(".", "") + "@" + a.Split(new string[] { "@" }, StringSplitOptions.RemoveEmptyEntries)[1];
                                    w.WriteLine(b.ToLower());
                                    listBox1.Items.Add(b.ToLower());
                                }
                                catch (Exception e)
                                {
                                    listBox1.Items.Add("Error: " + e.ToString());
                                }
                            }
                            w.Flush();
                            fs.Flush();
                            w.Close();
                            fs.Close();

                            m_rapi.CopyFileToDevice(filename, remote_filename, true);

                            string removeAddPCAccount = m_rapi.GetDeviceSystemFolderPath(SystemFolders.ProgramFiles) + "\\EvreLin\\AddPCAccount.exe";
                            listBox1.Items.Add("Create Remote Process... " + removeAddPCAccount);

                            m_rapi.CreateProcess(removeAddPCAccount, pairuid + " " + remote_filename);

                            listBox1.Items.Add("All success ... set GoogleAccountChanged to 'False'");
                            key.SetValue("GoogleAccountChanged", "False");
                            listBox1.Items.Add("GoogleAccountChanged = " + key.GetValue("GoogleAccountChanged"));
                        }
                        key.Close();
                    }
                    catch (Exception e)
                    {
                        listBox1.Items.Add("Access Error: " + e.ToString());
                    }
                    finally
                    {
                        rk.Close();
                    }
                }
                else
                {
                    listBox1.Items.Add("m_rapi not connected");
                }
                listBox1.SelectedIndex = listBox1.Items.Count - 1;
            }
            catch (Exception e)
            {
                listBox1.Items.Add("Initialize Error: " + e.ToString());
            }

            Environment.Exit(0);

        }

        private void button1_Click(object sender, EventArgs e)
        {
            tryToConnectToMobile();
        }

        private void tryToConnectToMobile()
        {
            listBox1.Items.Add("Try to connect");

            if (m_rapi.Connected)
            {
                listBox1.Items.Add("Already connect... Disconnect Now!");
                m_rapi.Disconnect();
                listBox1.Items.Add("Connect status:" + m_rapi.Connected);
            }
            if (m_rapi.DevicePresent)
            {
                listBox1.Items.Add("active sync active,connecting...");
                m_rapi.Connect(true);
                listBox1.Items.Add("connect complete!!");
            }
            else
            {
                listBox1.Items.Add("active sync inactive,cancle connect");
            }
            listBox1.Items.Add("Connect status:" + m_rapi.Connected);
            listBox1.SelectedIndex = listBox1.Items.Count - 1;
        }

        private void m_rapi_ActiveSync_Active()
        {
            this.Invoke(listBoxUpdate, this, new ListBoxStatusArgs(listBox1, "Event: ActiveSync Active"));
        }

        private void m_rapi_ActiveSync_Inactive()
        {
            this.Invoke(listBoxUpdate, this, new ListBoxStatusArgs(listBox1, "Event: ActiveSync Inactive"));
        }

        private void m_rapi_ActiveSync_Error()
        {
            this.Invoke(listBoxUpdate, this, new ListBoxStatusArgs(listBox1, "Event: ActiveSync Error"));
        }

        private void m_rapi_ActiveSync_Terminated()
        {
            this.Invoke(listBoxUpdate, this, new ListBoxStatusArgs(listBox1, "Event: ActiveSync Terminated"));
        }

        private void m_rapi_ActiveSync_Disconnect()
        {
            this.Invoke(listBoxUpdate, this, new ListBoxStatusArgs(listBox1, "Event: ActiveSync Disconnect"));
        }

        private void m_rapi_ActiveSync_Listen()
        {
            this.Invoke(listBoxUpdate, this, new ListBoxStatusArgs(listBox1, "Event: ActiveSync Listen"));
        }

        private void m_rapi_ActiveSync_Answer()
        {
            this.Invoke(listBoxUpdate, this, new ListBoxStatusArgs(listBox1, "Event: ActiveSync Answer"));
        }

        private void m_rapi_RAPIConnected()
        {
            listBox1.Items.Add("Event: RAPIConnected");
        }

        private void m_rapi_RAPIDisconnected()
        {
            listBox1.Items.Add("Event: RAPIDisconnected");
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                if (m_rapi.Connected)
                {
                    m_rapi.Disconnect();
                }
            }
            catch
            {
            }

        }

        private void mysleep(int milliseconds)
        {
            DateTime start = System.DateTime.Now;
            while ((DateTime.Now - start).TotalMilliseconds < milliseconds)
                Application.DoEvents();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            RegistryKey rk = Registry.CurrentUser;
            RegistryKey key = rk.OpenSubKey("Software\\Alririo\\EvreLin\\", true);
            key.SetValue("GoogleAccountChanged", "True");
            listBox1.Items.Add("GoogleAccountChanged = " + key.GetValue("GoogleAccountChanged").ToString());

        }
    }
}
