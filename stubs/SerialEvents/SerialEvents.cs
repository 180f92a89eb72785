// Stand-in for the SerialPort.DataReceived event, which Windows raises from a thread of its own
// and Mono never raises: a thread raises it through Mono's own internal raiser while the port is
// open and has bytes to read, until the program's thread ends. Main starts that on the form's
// port, then runs the program's own entry point, so that its start and its arguments
// (/AddinMode) are the program's own.
namespace Stubs
{
    using System;
    using System.IO.Ports;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;
    using CcLinker;

    public static class SerialEvents
    {
        /// <summary>Raises DataReceived on the port every 2 ms or so that it has bytes to read, for as long as the program's thread runs.</summary>
        public static Thread Raise(SerialPort port, Thread program)
        {
            MethodInfo raise = typeof(SerialPort).GetMethod("OnDataReceived", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(SerialDataReceivedEventArgs) }, null);
            object[] args = { Activator.CreateInstance(typeof(SerialDataReceivedEventArgs), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { SerialData.Chars }, null) };
            Thread thread = new Thread(() =>
            {
                while (program.IsAlive)
                {
                    try
                    {
                        if (port.IsOpen && port.BytesToRead > 0)
                        {
                            raise.Invoke(port, args);
                        }
                    }
                    catch (Exception)
                    {
                        // The port closed under the event.
                    }
                    Thread.Sleep(2);
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }

        [STAThread]
        public static void Main()
        {
            Thread program = Thread.CurrentThread;
            Thread watch = new Thread(() =>
            {
                Form1 form = null;
                while (form == null)
                {
                    Thread.Sleep(10);
                    try
                    {
                        form = Application.OpenForms.OfType<Form1>().FirstOrDefault();
                    }
                    catch (InvalidOperationException)
                    {
                        // The list changed while it was read.
                    }
                }
                Raise((SerialPort)typeof(Form1).GetField("serialPort1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form), program);
            });
            watch.IsBackground = true;
            watch.Start();
            typeof(Form1).Assembly.EntryPoint.Invoke(null, null);
        }
    }
}
