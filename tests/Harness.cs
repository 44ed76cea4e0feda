using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Solbetec.LDRConfigurator;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WGConfigurator.Tests
{
    /// <summary>
    /// A gateway key (HKLM, in the registry copy the test command sets), a gateway folder, a
    /// service state file and an IIS configuration of their own for each test, and ways to act on
    /// the form as a user would.
    /// </summary>
    public class Harness : IDisposable
    {
        public const string Key = @"SOFTWARE\Solbetec\WebGateway2008";
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "wgtest" + Guid.NewGuid().ToString("N"));
        public readonly string Gateway, Services, AppHost;
        private Timer answering;

        public Harness()
        {
            Gateway = Path.Combine(Dir, "gateway");
            Services = Path.Combine(Dir, "services.state");
            AppHost = Path.Combine(Dir, "applicationHost.config");
            Directory.CreateDirectory(Gateway);
            SetService(4, 2);
            File.WriteAllText(AppHost, "<configuration><system.applicationHost><sites>"
                + "<site name=\"One\"><application path=\"/\"><virtualDirectory path=\"/\" physicalPath=\"/srv/one\" /></application></site>"
                + "<site name=\"Two\"><application path=\"/\"><virtualDirectory path=\"/\" physicalPath=\"/srv/two\" /></application></site>"
                + "</sites></system.applicationHost></configuration>");
            Environment.SetEnvironmentVariable("WG_SERVICES_STATE", Services);
            Environment.SetEnvironmentVariable("WG_APPHOST_CONFIG", AppHost);
            Registry.LocalMachine.DeleteSubKeyTree(Key, false);
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(Key)) {
                k.SetValue("Path", Gateway);
            }
        }

        public void SetService(int status, int startType)
        {
            File.WriteAllText(Services, "W3SVC " + status + " " + startType + "\n");
        }

        public string Service
        {
            get { return File.ReadAllText(Services).Trim(); }
        }

        /// <summary>The form as Program creates it.</summary>
        public Solbetec.LDRConfigurator.WGConfigurator Open(bool allownet = false)
        {
            return new Solbetec.LDRConfigurator.WGConfigurator(false, allownet);
        }

        public static object Value(string subKey, string name)
        {
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(Key + (subKey == "" ? "" : "\\" + subKey))) {
                return k == null ? null : k.GetValue(name);
            }
        }

        public static T Get<T>(object o, string field)
        {
            return (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        public static object Call(object o, string method, params object[] args)
        {
            MethodInfo m = o.GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Instance)
                .First(i => i.Name == method && i.GetParameters().Length == args.Length);
            return m.Invoke(o, args);
        }

        /// <summary>Raises a protected On... event method of a control, such as OnClick or OnLeave.</summary>
        public static void Raise(Control c, string method)
        {
            c.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(EventArgs) }, null).Invoke(c, new object[] { EventArgs.Empty });
        }

        /// <summary>Types text into a box and leaves it.</summary>
        public static void Edit(TextBox tb, string text)
        {
            tb.Text = text;
            Raise(tb, "OnLeave");
            Raise(tb, "OnValidated");
        }

        public static void Click(object form, string button)
        {
            Raise(Get<Button>(form, button), "OnClick");
        }

        /// <summary>
        /// Answers the dialogs that open next, one step a dialog: a step clicks the button with that
        /// text, or, starting with "=", first types the rest into the dialog's
        /// editable combo box or else its text box.
        /// </summary>
        public void Answer(params string[] steps)
        {
            int next = 0;
            answering = new Timer { Interval = 300 };
            answering.Tick += (s, e) => {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList()) {
                    if (next < steps.Length && steps[next].StartsWith("=")) {
                        Control box = Find<ComboBox>(f).FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
                        (box ?? Find<TextBox>(f).First()).Text = steps[next++].Substring(1);
                    }
                    if (next < steps.Length) {
                        Button b = Find<Button>(f).FirstOrDefault(i => i.Text.Replace("&", "") == steps[next]);
                        if (b != null) {
                            next++;
                            b.PerformClick();
                        }
                    }
                }
                if (next == steps.Length) {
                    answering.Stop();
                }
            };
            answering.Start();
        }

        public static T[] Find<T>(Control c) where T : Control
        {
            return c.Controls.Cast<Control>().SelectMany(i => Find<T>(i)).Concat(c.Controls.OfType<T>()).ToArray();
        }

        public void Dispose()
        {
            if (answering != null) {
                answering.Dispose();
            }
            Directory.Delete(Dir, true);
        }
    }
}
