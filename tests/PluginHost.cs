using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// A thread of its own that runs a message loop, on which the plug-in tests load the plug-ins as
/// the main window loads them. Dialogs that the plug-ins open are answered by handlers given by
/// type name; message boxes are closed.
/// </summary>
public abstract class PluginHost : IDisposable
{
    private Form _UI;
    private readonly Dictionary<string, Action<Form>> _Answers = new Dictionary<string, Action<Form>>();
    private volatile bool _Disposed;

    /// <summary>Starts the thread and runs load on it, before its message loop.</summary>
    protected void StartUI(Action load)
    {
        ManualResetEvent ready = new ManualResetEvent(false);
        Thread ui = new Thread(delegate ()
        {
            _UI = new Form();
            IntPtr handle = _UI.Handle;
            load();
            ready.Set();
            Application.Run();
        });
        ui.SetApartmentState(ApartmentState.STA);
        ui.IsBackground = true;
        ui.Start();
        ready.WaitOne();
        Answer("MessageBoxForm", form => form.Close());
        Thread watcher = new Thread(WatchForms);
        watcher.IsBackground = true;
        watcher.Start();
    }

    public static void WaitFor(Func<bool> condition, int seconds = 20)
    {
        for (int i = 0; i < seconds * 10 && !condition(); i++)
        {
            Thread.Sleep(100);
        }
        Assert.True(condition());
    }

    public T OnUI<T>(Func<T> call)
    {
        return (T)_UI.Invoke(call);
    }

    /// <summary>Runs the call on the thread without waiting for it.</summary>
    public void LaterOnUI(MethodInvoker call)
    {
        _UI.BeginInvoke(call);
    }

    /// <summary>What to do with a dialog of this type name once it is shown, on its thread.</summary>
    public void Answer(string formType, Action<Form> answer)
    {
        lock (_Answers) _Answers[formType] = answer;
    }

    private void WatchForms()
    {
        HashSet<Form> answered = new HashSet<Form>();
        while (!_Disposed)
        {
            Thread.Sleep(100);
            try
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    Action<Form> answer;
                    lock (_Answers) _Answers.TryGetValue(form.GetType().Name, out answer);
                    if (answer != null && form.Visible && answered.Add(form))
                    {
                        form.BeginInvoke(new MethodInvoker(() => answer(form)));
                    }
                }
            }
            catch (InvalidOperationException)
            {
                // The list changed while it was read: look again.
            }
        }
    }

    public virtual void Dispose()
    {
        _Disposed = true;
        _UI.BeginInvoke(new MethodInvoker(Application.ExitThread));
    }
}
