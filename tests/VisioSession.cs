using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using cyreVex.ServerDataAddIn;
using Microsoft.Office.Interop.Visio;
using Office = Microsoft.Office.Core;

namespace cyreVex.Tests
{
    /// <summary>
    /// The Visio stand-in with the add-in started in it, as Visio loads it: ThisAddIn gets the
    /// application, and the ribbon that the add-in registers for a drawing is called as Office calls it.
    /// </summary>
    public sealed class VisioSession : IDisposable
    {
        public readonly Microsoft.Office.Interop.Visio.Application App = new Microsoft.Office.Interop.Visio.Application();
        public readonly ThisAddIn AddIn = new ThisAddIn();
        public readonly Office.RibbonUI RibbonUI = new Office.RibbonUI();

        public VisioSession()
        {
            cyreVexHelper.FilterXML = null;
            cyreVexHelper.WizardFilterXML = null;
            cyreVexHelper.ServerListChanged = false;
            AddIn.Start(App);
        }

        public static string AddInFolder
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        public Document NewDrawing()
        {
            Document drawing = App.Documents.AddEx(AddInFolder + "TemplateSCOM.vst", VisMeasurementSystem.visMSDefault, 0, 0);
            Ribbon().Ribbon_Load(RibbonUI);
            return drawing;
        }

        public Ribbon Ribbon()
        {
            return (Ribbon)App.GetRegisteredRibbon(App.ActiveDocument);
        }

        public void Click(string id)
        {
            Ribbon().OnAction(new Office.RibbonControl(id));
        }

        public Office.CommandBarButton MenuButton(string caption)
        {
            Office.CommandBarPopup menu = (Office.CommandBarPopup)App.CommandBars.ActiveMenuBar.Controls["System &Center"];
            return (Office.CommandBarButton)menu.Controls[caption];
        }

        public DataRecordset Recordset(string name)
        {
            return App.ActiveDocument.DataRecordsets.Cast<DataRecordset>().Single(r => r.Name == name);
        }

        public void Dispose()
        {
            App.Quit();
            AddIn.Stop();
        }
    }

    /// <summary>
    /// Answers the dialogs a command shows, so no dialog blocks a test: each form that shows gets the
    /// next answer (a message box is answered Yes or OK), and message texts are kept.
    /// </summary>
    public sealed class Dialogs : IDisposable
    {
        readonly Queue<Action<Form>> answers;
        readonly HashSet<Form> seen = new HashSet<Form>();
        readonly Timer timer = new Timer { Interval = 50 };
        public readonly List<string> Messages = new List<string>();
        public readonly List<Form> Forms = new List<Form>();

        static Dialogs active;
        readonly Dialogs outer;

        /// <summary>
        /// The newest Dialogs answers; the one it was made inside answers again once it is disposed.
        /// </summary>
        public Dialogs(params Action<Form>[] answers)
        {
            outer = active;
            active = this;
            this.answers = new Queue<Action<Form>>(answers);
            timer.Tick += Tick;
            timer.Start();
        }

        void Tick(object sender, EventArgs e)
        {
            if (active != this)
                return;
            foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToArray())
            {
                if (!form.Visible || !seen.Add(form))
                    continue;
                FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text != null)
                {
                    Messages.Add((string)text.GetValue(form));
                    bool yesNo = form.Controls.Cast<Control>().Any(c => c is Button && c.Text.Replace("&", "") == "Yes");
                    form.BeginInvoke(new Action(() => form.DialogResult = yesNo ? DialogResult.Yes : DialogResult.OK));
                    continue;
                }
                Forms.Add(form);
                Action<Form> answer = answers.Count > 0 ? answers.Dequeue() : Close;
                form.BeginInvoke(new Action(() => answer(form)));
            }
        }

        public static void Close(Form form)
        {
            form.DialogResult = DialogResult.Cancel;
        }

        public static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        public static void Click(Form form, string button)
        {
            Find<Button>(form, button).PerformClick();
        }

        public void Dispose()
        {
            active = outer;
            timer.Dispose();
        }
    }
}
