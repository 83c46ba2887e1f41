// Stand-in of the host program: it loads the plug-in, sets the SDK's globals, runs a WinForms
// message loop and takes its commands from standard input, printing what happens (see README).
using DXP;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Host
{
    internal static class Program
    {
        private static Client client;
        private static object commands;

        [STAThread]
        private static void Main(string[] args)
        {
            var plugin = Assembly.LoadFrom(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CMPTEditor.dll"));
            client = Client.Install((IServerModule)Activator.CreateInstance(plugin.GetTypes().First(t => typeof(ServerModule).IsAssignableFrom(t))));
            commands = plugin.CreateInstance("Commands");

            var context = new WindowsFormsSynchronizationContext();
            SynchronizationContext.SetSynchronizationContext(context);
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    context.Send(Execute, line.Trim());
                }
                context.Post(state => Application.Exit(), null);
            }) { IsBackground = true }.Start();
            Console.WriteLine("ready");
            Application.Run();
        }

        /// <summary>
        /// Runs one command line on the UI thread; an error is printed, not thrown.
        /// </summary>
        private static void Execute(object state)
        {
            var words = ((string)state).Split(new[] { ' ' }, 2);
            var argument = words.Length > 1 ? words[1] : string.Empty;
            var document = client.FocusedDocument;
            try
            {
                switch (words[0])
                {
                    case "":
                        break;
                    case "open":
                        client.OpenDocument(argument);
                        break;
                    case "new":
                        client.OpenDocument(string.Empty);
                        break;
                    case "save":
                    case "close":
                    case "call":
                        if (document == null) Console.WriteLine("error: no document is open");
                        else if (words[0] == "save") document.DoFileSave("CMPT");
                        else if (words[0] == "close") client.CloseDocument(document);
                        else Call(document, argument);
                        break;
                    case "run":
                        Run(document, argument);
                        break;
                    default:
                        Console.WriteLine("error: unknown command " + words[0]);
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("error: " + ((ex as TargetInvocationException)?.InnerException ?? ex).Message);
            }
        }

        /// <summary>
        /// Asks GetState_NAME with Enabled and Visible true and Checked false, then runs Command_NAME
        /// with the focused document's view when it is enabled.
        /// </summary>
        private static void Run(IServerDocument document, string argument)
        {
            var words = argument.Split(new[] { ' ' }, 2);
            var name = words[0];
            object[] state = { document?.Views.FirstOrDefault(), words.Length > 1 ? words[1] : string.Empty, true, false, true, string.Empty, string.Empty };
            var getState = commands.GetType().GetMethod("GetState_" + name);
            var command = commands.GetType().GetMethod("Command_" + name);
            if (getState == null || command == null)
            {
                Console.WriteLine("error: unknown command " + name);
                return;
            }
            getState.Invoke(commands, state);
            Console.WriteLine(name + ": Enabled=" + state[2] + " Checked=" + state[3] + " Visible=" + state[4]);
            if (!(bool)state[2])
            {
                Console.WriteLine(name + " is disabled");
                return;
            }
            object[] call = { state[0], state[1] };
            command.Invoke(commands, call);
            Console.WriteLine(name + " returned parameters: " + call[1]);
        }

        /// <summary>
        /// Calls a scripting member of a document that offers service "FreeBinaryDocument".
        /// </summary>
        private static void Call(IServerDocument document, string argument)
        {
            var words = argument.Split(new[] { ' ' }, 2);
            var member = typeof(IFreeBinaryDocument).GetMethod(words[0]);
            if (!document.SupportsService("FreeBinaryDocument") || member == null)
            {
                Console.WriteLine("error: the document has no scripting member " + words[0]);
                return;
            }
            var result = member.Invoke(document, member.GetParameters().Length == 0 ? null : new object[] { words.Length > 1 ? words[1] : string.Empty });
            Console.WriteLine(words[0] + (member.ReturnType == typeof(void) ? " done" : ": " + result));
        }
    }
}
