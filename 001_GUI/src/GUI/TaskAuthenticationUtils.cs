/*
 * Handles a task's request for credentials on the UI thread. A call from another thread re-enters
 * the same method through the control's dispatcher and waits for it. On the UI thread, limited
 * mode stops the task, shows a message and runs the Caller callback at once. Otherwise a
 * credential form takes the task, manager and Caller.
 */
using System;
using System.Windows.Controls;
using Parser.Tasks;
using GUI.Messages;
namespace GUI
{
    public class TaskAuthenticationUtils
    {
        static internal void SafeViewAuthenticationNeeded(Control control, Task task, TasksManager tasksManager, AuthenticationNeededEventArgs parameters, Action Caller)
        {
            if (!control.Dispatcher.CheckAccess())
            {
                // create a handler with the same arguments and call it with SafeInvoke
                AuthenticateWindowEventHandler hand = new AuthenticateWindowEventHandler(SafeViewAuthenticationNeeded);
                // The call is synchronous, so the background thread blocks until the UI-thread
                // pass has opened the form or finished the limited-mode path.
                SafeInvoke(control, hand, true, control, task, tasksManager, parameters, Caller);
            }
            else
            {
                if (Configuration.GlobalConfiguration.Instance.Limited)
                {
                    // In limited mode no credentials are requested; the task is stopped with
                    // FileSavingFailure and Caller runs right away, so the waiting side is still
                    // resumed.
                    task.Stop(TaskErrors.FileSavingFailure);
                    MainWindow mw = (MainWindow)MainWindow.win;
                    mw.CreateMessageBox(GUI.Messages.Messages.Private);
                    Caller();
                }
                else
                {
                    // Caller is handed to the form instead of being run here.
                    SetCredentialForm scForm = new SetCredentialForm(task, parameters, tasksManager, Caller);
                    scForm.Show();
                }
            }
        }
        /// <summary>
        /// The signature matches SafeViewAuthenticationNeeded so the method can wrap itself for
        /// dispatcher marshalling.
        /// </summary>
        internal delegate void AuthenticateWindowEventHandler(Control control, Task task, TasksManager tasksManager, AuthenticationNeededEventArgs parameters, Action Caller);

        static object syncObject = new object();
        /// <summary>
        /// Synchronous calls return the delegate's result through Dispatcher.Invoke, and
        /// asynchronous ones return the queued DispatcherOperation from BeginInvoke.
        /// </summary>
        static private object SafeInvoke(Control container, Delegate safeDelegate, bool synchronous, params object[] parameters)
        {
            try
            {
                if (synchronous)
                    return container.Dispatcher.Invoke(safeDelegate, parameters);
                else
                    return container.Dispatcher.BeginInvoke(safeDelegate, parameters);
            }
            catch (InvalidOperationException)
            {
                // An InvalidOperationException from the dispatcher is swallowed, so the caller
                // gets null and the delegate may not have run.
                return null;
            }
        }
    }
}
