/*
 * Runs the program's window inside the test process against a temporary device file. Hardware
 * writes that file and points USB_DEVICES_FILE at it, then Wizard builds the model from the
 * command line, shows MainForm and drives it by clicking buttons and pumping Application.DoEvents.
 * A 50 ms timer, which only ticks while messages are pumped, answers message boxes and fills the
 * Open dialog. Because the device file and environment variable are process-wide, test
 * parallelization is switched off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenteVel.Tests
{
    /// <summary>
    /// The program's window started as Program starts it, on a device file that the test writes.
    /// Message boxes are answered with their first button (OK, Yes) unless Answer says otherwise,
    /// and the Open dialog picks FileToOpen.
    /// </summary>
    sealed class Wizard : IDisposable
    {
        public readonly Model Model;
        public readonly MainForm Form;
        public readonly List<string> Messages = new List<string>();
        public string FileToOpen;
        public string OpenDialogFirstFileType;
        /// <summary>
        /// Returns an index among the box's non-null buttons; the default 0 takes the first, and 1
        /// would take the second.
        /// </summary>
        public Func<string, int> Answer = message => 0;
        private readonly System.Windows.Forms.Timer dialogTimer = new System.Windows.Forms.Timer { Interval = 50 };

        public Wizard(string devices, params string[] args)
        {
            // Attach runs first so the environment variable is already set when the command line
            // is parsed and the form is created.
            Hardware.Attach(devices);
            Model = Program.ParseCommandLine(args);
            Form = new MainForm(Model);
            dialogTimer.Tick += AnswerDialogs;
            dialogTimer.Start();
            Form.Show();
            Application.DoEvents();
        }

        public T Find<T>(string name) where T : Control
        {
            // Searches nested controls too; First throws if no control has the name, and the cast
            // throws if it has another type.
            return (T)Form.Controls.Find(name, true).First();
        }

        public ComboBox Devices
        {
            get { return Find<ComboBox>("comboBoxDevices"); }
        }

        public void Click(string buttonName)
        {
            Find<Button>(buttonName).PerformClick();
            // A modal dialog opened by the click runs its own message loop, where the timer
            // answers it before PerformClick returns.
            Application.DoEvents();
        }

        public void Next()
        {
            Click("buttonNext");
        }

        /// <summary>Goes on from the device page with the firmware taken from a file.</summary>
        public void NextWithoutServer()
        {
            Find<CheckBox>("checkBoxCheckForLatestFirmware").Checked = false;
            Next();
        }

        /// <summary>Waits for the end of the update on the download page.</summary>
        public void WaitForTheUpdate()
        {
            WaitUntil(() => Find<Button>("buttonNext").Enabled && Find<Button>("buttonNext").Text == "Finish");
        }

        public IWizardPage CurrentPage
        {
            get { return (IWizardPage)typeof(MainForm).GetField("currentPage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form); }
        }

        public void Choose(string firmwareFile)
        {
            // Set before the click because the timer reads it when the Open dialog appears.
            FileToOpen = firmwareFile;
            Click("buttonBrowse");
        }

        public void WaitUntil(Func<bool> condition, int seconds = 30)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    throw new TimeoutException("The wizard did not get there; messages: " + string.Join(" / ", Messages));
                }
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        private void AnswerDialogs(object sender, EventArgs e)
        {
            // The list is copied first because clicking a button closes the dialog and changes
            // Application.OpenForms.
            foreach (var dialog in Application.OpenForms.Cast<Form>().Where(f => f != Form).ToList())
            {
                // A form whose type has a private msgbox_text field is taken as a message box; its
                // text and buttons are read by reflection.
                var text = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text != null)
                {
                    var message = (string)text.GetValue(dialog);
                    Messages.Add(message);
                    var buttons = (Button[])dialog.GetType().GetField("buttons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
                    // ElementAt throws if Answer returns an index past the last non-null button.
                    buttons.Where(b => b != null).ElementAt(Answer(message)).PerformClick();
                }
                else if (dialog.Text == "Open Firmware File")
                {
                    // Only exact ComboBox instances count, ordered top to bottom: the topmost
                    // receives the file name and the one below it is read as the file type.
                    var combos = dialog.Controls.OfType<ComboBox>().Where(c => c.GetType() == typeof(ComboBox)).OrderBy(c => c.Top).ToList();
                    OpenDialogFirstFileType = combos[1].Text;
                    combos[0].Text = FileToOpen;
                    dialog.Controls.OfType<Button>().First(b => b.Text == "Open").PerformClick();
                }
            }
        }

        public void Dispose()
        {
            // The timer stops first so no tick runs against the disposed form.
            dialogTimer.Stop();
            typeof(MainForm).GetField("exiting", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Form, true);
            Form.Dispose();
            Application.DoEvents();
        }
    }

    /// <summary>The USB hardware: a device file that the stand-ins read and write.</summary>
    static class Hardware
    {
        public static string File { get; private set; }

        public static void Attach(string devices)
        {
            // A new GUID name per Attach gives each test its own file; File then points at the
            // latest one.
            File = Path.Combine(Path.GetTempPath(), "fentevel-devices-" + Guid.NewGuid() + ".xml");
            System.IO.File.WriteAllText(File, "<Devices>" + devices + "</Devices>");
            Environment.SetEnvironmentVariable("USB_DEVICES_FILE", File);
        }

        public static XElement Device(string path)
        {
            // Reloads the file on every call so it sees what the program has written; First throws
            // if no Device has that path.
            return XDocument.Load(File).Root.Elements("Device").First(d => (string)d.Attribute("path") == path);
        }

        public static void Change(string path, string attribute, string value)
        {
            var document = XDocument.Load(File);
            document.Root.Elements("Device").First(d => (string)d.Attribute("path") == path).SetAttributeValue(attribute, value);
            document.Save(File);
        }

        /// <summary>A firmware package: a zip file holding one build vector.</summary>
        public static string Package(string version, string productIds, string contents = "", string attributes = "")
        {
            var file = Path.Combine(Path.GetTempPath(), "fentevel-fw-" + Guid.NewGuid() + ".zip");
            using (var zip = ZipFile.Open(file, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("BuildVector.xml").Open()))
            {
                // For example, Package("1.3.0", "24A0") writes <BuildVector mainVersion='1.3.0'
                // ><Product id='24A0'/></BuildVector>; ids split on single spaces each become a
                // Product, and attributes and contents go in unescaped.
                writer.Write("<BuildVector mainVersion='" + version + "' " + attributes + ">" +
                             string.Concat(productIds.Split(' ').Select(id => "<Product id='" + id + "'/>")) + contents + "</BuildVector>");
            }
            return file;
        }
    }
}
