// Stand-in for the Android device and the app's Android head, which are not part of the sources: a console program
// that registers the platform services, starts the App and lets a person (or a script on standard input) use its
// pages with commands. See README.md.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Syncfusion.SfDataGrid.XForms;
using TripUpload.Interfaces;
using TripUpload.PlatformSpecific;
using Xamarin.Forms;

namespace TripUpload.Host
{
    public class Host
    {
        const int SettleMilliseconds = 1000;
        static readonly AndroidHead ms_objHead = new AndroidHead();

        readonly TextReader m_trInput;
        readonly TextWriter m_twOutput;
        TaskCompletionSource<bool> m_tcsAlert;
        bool m_blnAlertHasAccept;
        volatile bool m_blnClosed;

        public Host(TextReader trInput, TextWriter twOutput)
        {
            m_trInput = trInput;
            m_twOutput = TextWriter.Synchronized(twOutput);
        }

        public static string DataFolder => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
        public App App { get; private set; }
        public bool IsClosed => m_blnClosed;

        public static void Main()
        {
            new Host(Console.In, Console.Out).Run();
        }

        public void Run()
        {
            var scOld = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
            try
            {
                Start();
                string strLine;
                while (!m_blnClosed && (strLine = m_trInput.ReadLine()) != null)
                {
                    Execute(strLine.Trim());
                    Settle();
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(scOld);
            }
        }

        // What the Android head does: platform services, the App, its main page shown, OnStart.
        public void Start()
        {
            Directory.CreateDirectory(DataFolder);
#pragma warning disable CS0618
            Device.OS = TargetPlatform.Android;
#pragma warning restore CS0618
            ms_objHead.Host = this;
            DependencyService.RegisterSingleton<IAndroidMethods>(ms_objHead);
            DependencyService.RegisterSingleton<ISave>(ms_objHead);
            DependencyService.RegisterSingleton<IAppUpdate>(ms_objHead);
            Application.AlertHandler = OpenAlert;
            App = new App();
            App.MainPage.SendAppearing();
            App.SendStart();
            Settle();
        }

        // Waits until an alert is open, or no started or queued work is pending and nothing in the app has changed for a
        // short while.
        public void Settle()
        {
            var swWatch = Stopwatch.StartNew();
            while (m_tcsAlert == null && !m_blnClosed && swWatch.Elapsed.TotalSeconds < 60
                && (MainThreadContext.Pending > 0 || ThreadPool.PendingWorkItemCount > 0
                    || Environment.TickCount64 - Application.LastChange < SettleMilliseconds))
            {
                Thread.Sleep(20);
            }
        }

        Task<bool> OpenAlert(string strTitle, string strMessage, string strAccept, string strCancel)
        {
            var tcsAlert = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            m_blnAlertHasAccept = strAccept != null;
            m_tcsAlert = tcsAlert;
            Print("ALERT " + strTitle + ": " + strMessage + " [" + (strAccept == null ? strCancel : strAccept + "/" + strCancel) + "]");
            return tcsAlert.Task;
        }

        void Print(string strLine) => m_twOutput.WriteLine(strLine);

        Page CurrentPage => ((NavigationPage)App.MainPage).CurrentPage;

        public void Execute(string strLine)
        {
            string[] astrWords = strLine.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string strCommand = astrWords.FirstOrDefault() ?? "";
            string strRest = astrWords.Length > 1 ? astrWords[1] : "";
            Application.Touch();
            if (m_tcsAlert != null)
            {
                AnswerAlert(strCommand.ToLowerInvariant());
                return;
            }
            switch (strCommand)
            {
                case "page":
                    PrintPage(CurrentPage);
                    break;
                case "tap":
                    Tap(strRest);
                    break;
                case "type":
                    var astrType = strRest.Split(' ', 2);
                    var enEntry = Find<Entry>(e => e.StyleId == astrType[0], "entry " + astrType[0]);
                    if (enEntry != null)
                    {
                        enEntry.Text = astrType.Length > 1 ? astrType[1] : "";
                        enEntry.SendCompleted();
                    }
                    break;
                case "pick":
                    var astrPick = strRest.Split(' ', 2);
                    var pckPicker = Find<Picker>(p => p.StyleId == astrPick[0], "picker " + astrPick[0]);
                    int intIndex = pckPicker?.Items.IndexOf(astrPick.Length > 1 ? astrPick[1] : "") ?? -1;
                    if (pckPicker != null && intIndex < 0)
                    {
                        Print("No item " + strRest);
                    }
                    else if (pckPicker != null)
                    {
                        pckPicker.SelectedIndex = intIndex;
                    }
                    break;
                case "edit":
                    EditCell(strRest.Split(' ', 3));
                    break;
                case "back":
                    var navPage = (NavigationPage)App.MainPage;
                    if (navPage.NavigationStack.Count > 1 && NavigationPage.GetHasBackButton(CurrentPage))
                    {
                        navPage.PopAsync();
                    }
                    else
                    {
                        Print("This page has no back button");
                    }
                    break;
                case "quit":
                    m_blnClosed = true;
                    break;
                case "":
                    break;
                default:
                    Print("Unknown command: " + strCommand + " (page, tap, type, pick, edit, back, quit)");
                    break;
            }
        }

        void AnswerAlert(string strAnswer)
        {
            var tcsAlert = m_tcsAlert;
            if (strAnswer != "yes" && strAnswer != "ok" && (strAnswer != "no" || !m_blnAlertHasAccept))
            {
                Print("Answer the alert: " + (m_blnAlertHasAccept ? "yes or no" : "ok"));
                return;
            }
            m_tcsAlert = null;
            tcsAlert.SetResult(m_blnAlertHasAccept && strAnswer != "no");
        }

        static IEnumerable<Element> Visible(Element elElement)
        {
            if (elElement is VisualElement veElement && !veElement.IsVisible)
            {
                yield break;
            }
            yield return elElement;
            foreach (var elChild in elElement.LogicalChildren.SelectMany(Visible))
            {
                yield return elChild;
            }
        }

        T Find<T>(Func<T, bool> fnMatch, string strWhat) where T : Element
        {
            T objFound = Visible(CurrentPage).OfType<T>().FirstOrDefault(fnMatch);
            if (objFound == null)
            {
                Print("No " + strWhat + " on this page");
            }
            return objFound;
        }

        void Tap(string strText)
        {
            var elControl = Find<Element>(e => (e as Button)?.Text == strText || (e as ToolbarItem)?.Text == strText, "button " + strText);
            if (elControl is Button btnButton)
            {
                if (btnButton.IsEnabled)
                {
                    btnButton.SendClicked();
                }
                else
                {
                    Print("Button " + strText + " is disabled");
                }
            }
            else
            {
                (elControl as ToolbarItem)?.Command?.Execute(null);
            }
        }

        void EditCell(string[] astrArguments)
        {
            var dgGrid = Find<SfDataGrid>(g => true, "grid");
            if (dgGrid == null || astrArguments.Length < 2 || !int.TryParse(astrArguments[0], out int intRow))
            {
                Print("Usage: edit ROW COLUMN VALUE");
                return;
            }
            int intColumn = dgGrid.Columns.FindIndex(c => c.MappingName == astrArguments[1]
                || string.Equals(c.HeaderText.Replace(" ", ""), astrArguments[1], StringComparison.OrdinalIgnoreCase));
            if (intColumn < 0 || !dgGrid.BeginEdit(intRow, intColumn))
            {
                Print("Cell " + astrArguments[0] + " " + astrArguments[1] + " cannot be edited");
                return;
            }
            dgGrid.EditorText = astrArguments.Length > 2 ? astrArguments[2] : "";
            dgGrid.EndEdit();
        }

        void PrintPage(Page pgPage)
        {
            var vwTitle = NavigationPage.GetTitleView(pgPage);
            Print("== " + pgPage.Title + (vwTitle == null ? "" : " | " + string.Join(" ", Visible(vwTitle).OfType<Label>().Select(l => l.Text))));
            Print("toolbar: " + string.Join(" | ", pgPage.ToolbarItems.Select(t => t.Text)));
            foreach (var elElement in Visible(pgPage))
            {
                switch (elElement)
                {
                    case Label lblLabel when !string.IsNullOrEmpty(lblLabel.Text):
                        Print("label: " + lblLabel.Text.Replace("\r\n", " ").Trim());
                        break;
                    case Entry enEntry:
                        Print("entry " + enEntry.StyleId + ": " + enEntry.Text);
                        break;
                    case Picker pckPicker:
                        Print("picker " + pckPicker.StyleId + ": " + string.Join(", ", pckPicker.Items)
                            + " (selected: " + (pckPicker.SelectedIndex < 0 ? "none" : pckPicker.Items[pckPicker.SelectedIndex]) + ")");
                        break;
                    case Button btnButton:
                        Print("button: " + btnButton.Text + (btnButton.IsEnabled ? "" : " (disabled)"));
                        break;
                    case ProgressBar pbProgress:
                        Print("progress: " + Math.Round(pbProgress.Progress * 100) + "%");
                        break;
                    case SfDataGrid dgGrid:
                        Print("grid: " + string.Join(" | ", dgGrid.Columns.Select(c => c.HeaderText.Length > 0 ? c.HeaderText : c.MappingName)));
                        int intRow = 1;
                        foreach (var objRow in dgGrid.Rows)
                        {
                            Print("  " + intRow++ + ": " + string.Join(" | ", dgGrid.Columns.Select(c => SfDataGrid.CellValue(objRow, c))));
                        }
                        break;
                }
            }
        }

        // The app's main thread as far as pending work goes: counts the async void methods started on it (commands,
        // event handlers) and the continuations posted to it, which run on the thread pool.
        class MainThreadContext : SynchronizationContext
        {
            static int ms_intPending;

            public static int Pending => Volatile.Read(ref ms_intPending);

            public override void OperationStarted() => Interlocked.Increment(ref ms_intPending);

            public override void OperationCompleted()
            {
                Application.Touch();
                Interlocked.Decrement(ref ms_intPending);
            }

            /// <summary>
            /// Unlike the main-thread context of Xamarin.Android, which runs posted work one item
            /// at a time on the UI thread's looper, each posted callback here goes to the thread
            /// pool. Two continuations can therefore run at the same time on different threads. The
            /// pending count lets Settle wait for them all.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
                OperationStarted();
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    SetSynchronizationContext(this);
                    try
                    {
                        d(state);
                    }
                    finally
                    {
                        SetSynchronizationContext(null);
                        OperationCompleted();
                    }
                });
            }

            public override SynchronizationContext CreateCopy() => this;
        }

        // The platform services that the Android head registers.
        class AndroidHead : IAndroidMethods, ISave, IAppUpdate
        {
            public Host Host { get; set; }

            public void CloseApp()
            {
                Host.Print("App closed.");
                Host.m_blnClosed = true;
            }

            public void SaveAndView(string strFileName, string strContentType, MemoryStream stmStream)
            {
                string strPath = Path.Combine(DataFolder, "exports", strFileName);
                Directory.CreateDirectory(Path.GetDirectoryName(strPath));
                File.WriteAllBytes(strPath, stmStream.ToArray());
                Host.Print("Saved " + strContentType + ": " + strPath);
            }

            public bool UpdateCapable => true;
            public string GetPackageName() => typeof(Host).Assembly.GetName().Name;
            public int GetPackageVersion() => typeof(Host).Assembly.GetName().Version.Build;

            public void DoUpdate(byte[] abytApk)
            {
                string strPath = Path.Combine(DataFolder, "updates", GetPackageName() + ".apk");
                Directory.CreateDirectory(Path.GetDirectoryName(strPath));
                File.WriteAllBytes(strPath, abytApk);
                Host.Print("Update package installed from: " + strPath);
            }
        }
    }
}
