/*
 * Runs a background loop that asks the monitor form to refresh itself on its UI thread about every
 * 250 ms until stopped. StartSequence launches the loop and StopSequence clears the shared Running
 * flag, aborts the thread and shuts down communication.
 */
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using DormeVex.Data;

namespace DormeVex
{
	public class MonitorThread
	{
		private bool running;
		private Thread thread;
		private CData cData;

		public MonitorThread(CData _cData)
		{
			cData = _cData;
		}

		public void StartSequence()
		{
			thread = new Thread(new ThreadStart(this.Run));
			thread.Name = "SequenceThread";
			thread.Start();
		}

		public void StopSequence()
		{
			if (thread != null)
			{
				// Cleared before the abort so the loop's checks of the locked flag also see the
				// stop.
				Running = false;
				thread.Abort();
				thread = null;
				cData.dlgMonitorError.Hide();
			}
			// Runs even when no thread was started.
			cData.Comm.ExitComm();
		}

		public void Run()
		{
			try
			{
				Running = true;

				//execute until stopped
				do
				{
					//UI changes must be executed in main thread 
					cData.dlgFrmMonitor.Invoke(new MethodInvoker(cData.dlgFrmMonitor.UpdateMonitor));

					//wait up to 250 ms
					for (int i = 0; i < 5; i++)
					{
						// see if stopped and break
						if (Running)
							Thread.Sleep(50);
						else
							break;
					}
				} while (Running);
			}
			finally
			{
			}
		}

		public bool Running
		{
			get
			{
				// The lock is needed because the UI thread writes this flag while the worker
				// thread reads it.
				lock (this)
				{
					return running;
				}
			}
			set
			{
				lock (this)
				{
					running = value;
				}
			}
		}

	}
}
