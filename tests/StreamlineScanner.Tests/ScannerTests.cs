using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using StreamlineScanner;
using Xunit;

public class ScannerTests : IDisposable
{
    // the tuner stand-in serves Tuner A (DVB-C, DVB-T) and Tuner B (DVB-C, DVB-S/S2) on 127.0.0.1
    private readonly Process tuner = Process.Start(new ProcessStartInfo(
        Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StreamlineTuner.exe"),
        "\"Tuner A\" 6 DVB-T SN-A01 \"Tuner B\" 65540 DVB-S/S2 SN-B02") { UseShellExecute = false, RedirectStandardOutput = true });

    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets a fresh server whose client
    /// counts start at zero.
    /// </summary>
    public ScannerTests()
    {
        // it says so once it serves
        tuner.StandardOutput.ReadLine();
    }

    public void Dispose()
    {
        // One test kills the server itself, hence the check. WaitForExit lets the process end
        // before the next test binds the same port.
        if (!tuner.HasExited) tuner.Kill();
        tuner.WaitForExit();
    }

    [Fact]
    public void networkScanListsTheTunersUntilTheyStop()
    {
        // the window opens after the first round has been answered: that round must not be lost
        withProgram(form =>
        {
            var list = find<ListView>(form, "listView1");
            waitFor(() => list.Items.Count == 2);
            // Columns are ip, id, devicename, clients, capabilities, serial and connected. Nothing
            // is attached yet, so the clients column is 0 and connected is "No".
            Assert.Equal(new[] { "127.0.0.1", "0", "Tuner A", "0", "6", "SN-A01", "No" }, cells(list.Items[0]));
            Assert.Equal(new[] { "127.0.0.1", "1", "Tuner B", "0", "65540", "SN-B02", "No" }, cells(list.Items[1]));
            // With the server gone, the next round gets no answers, so every known row is deleted.
            tuner.Kill();
            waitFor(() => list.Items.Count == 0);
        }, 2500);
    }

    [Fact]
    public void connectingAScannedTunerListsItWithItsModes()
    {
        withProgram(form =>
        {
            var list = find<ListView>(form, "listView1");
            waitFor(() => list.Items.Count == 2);
            // This selects Tuner B (id 1). The confirmation is answered Yes before the click opens
            // it.
            list.Items[1].Selected = true;
            answer(DialogResult.Yes);
            find<Button>(form, "ConnectButton").PerformClick();
            // The client count changes only when a later scan round reports the attach, hence the
            // wait.
            waitFor(() => list.Items[1].SubItems[3].Text == "1");
            var devices = localDevices(form);
            // Local rows hold devicename, host, portid, mode and capabilities. The mode comes from
            // the tuner's reply to the attach.
            Assert.Equal(new[] { "Tuner B", "127.0.0.1", "1", "DVB-S/S2", "65540" }, cells(devices.Items[0]));
            Assert.Equal(new object[] { "DVB-C", "DVB-S/S2" }, form.cbarray[0].Items.Cast<object>());
            Assert.Equal("DVB-S/S2", form.cbarray[0].Text);
        });
    }

    [Fact]
    public void enteringAnIpAttachesTheTunerAtThatPort()
    {
        withProgram(form =>
        {
            foreach (var typed in new[] { "", "127.0.0.1:1", "127.0.0.1" })
            {
                answer(DialogResult.OK, typed);
                find<Button>(form, "manualConnectButton").PerformClick();
            }
            // Cancel makes getIPAddress return "", so the typed text is ignored and the count
            // stays at 2.
            answer(DialogResult.Cancel, "127.0.0.1:1");
            find<Button>(form, "manualConnectButton").PerformClick();
            var devices = localDevices(form);
            Assert.Equal(new[] { "Tuner B", "127.0.0.1", "1", "DVB-S/S2", "65540" }, cells(devices.Items[0]));
            Assert.Equal(new[] { "Tuner A", "127.0.0.1", "0", "DVB-T", "6" }, cells(devices.Items[1]));
            Assert.Equal(2, devices.Items.Count);
        });
    }

    [Fact]
    public void unloadingADeviceLeavesEachRowItsOwnDropdown()
    {
        withProgram(form =>
        {
            // These attach directly through the connector, without the UI.
            form.slc.registerClient("127.0.0.1", "1");
            form.slc.registerClient("127.0.0.1", "0");
            var list = find<ListView>(form, "listView1");
            waitFor(() => list.Items.Count == 2 && list.Items[1].SubItems[3].Text == "1");
            var devices = localDevices(form);
            devices.Items[0].Selected = true;
            answer(DialogResult.Yes);
            // On the local devices tab, the same button with a device selected unloads it.
            find<Button>(form, "ConnectButton").PerformClick();
            Assert.Equal(new[] { "Tuner A", "127.0.0.1", "0", "DVB-T", "6" }, cells(devices.Items.Cast<ListViewItem>().Single()));
            // The one remaining dropdown shows Tuner A's mode, not the removed Tuner B's.
            Assert.Equal("DVB-T", form.cbarray.Single().Text);
            find<TabControl>(form, "tabControl1").SelectedIndex = 0;
            // Returning to the scan tab, Tuner B's client count falls back to 0 once a round
            // reports the detach.
            waitFor(() => list.Items[1].SubItems[3].Text == "0");
        });
    }

    [Fact]
    public void changingTheDeviceModeKeepsItOnlyWhenConfirmed()
    {
        withProgram(form =>
        {
            form.slc.registerClient("127.0.0.1", "1");
            foreach (var confirm in new[] { DialogResult.No, DialogResult.Yes })
            {
                var dropdown = localDevices(form).Controls.OfType<ComboBox>().Single();
                dropdown.SelectedItem = "DVB-C";
                answer(confirm);
                // Setting SelectedItem from code does not raise SelectionChangeCommitted, so the
                // user-commit handler is invoked directly.
                typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(dropdown, new object[] { EventArgs.Empty });
                // Answering No puts the previous mode back, and Yes keeps the new one.
                Assert.Equal(confirm == DialogResult.Yes ? "DVB-C" : "DVB-S/S2", dropdown.Text);
            }
            find<TabControl>(form, "tabControl1").SelectedIndex = 0;
            Assert.Equal("DVB-C", cells(localDevices(form).Items[0])[3]);
            Assert.Equal("DVB-C", form.cbarray[0].Text);
        });
    }

    [Fact]
    public void attachingATunerThatDoesNotAnswerFails()
    {
        // The server serves only ids 0 and 1, so it ignores id 7, the two-second receive times
        // out, and a nonzero code is returned.
        Assert.NotEqual(0, new StreamlineConnect().registerClient("127.0.0.1", "7"));
        Assert.Empty(Module1.media_enum_devices());
    }

    // runs the program as Program.start joins it, on a UI thread of its own, and detaches what the job attached
    private static void withProgram(Action<Form1> job, int showAfter = 0)
    {
        // An exception on the UI thread would not reach xUnit, so it is stored and rethrown after
        // Join with its original stack.
        Exception failure = null;
        var thread = new Thread(() =>
        {
            var form = Program.start("127.0.0.1");
            try
            {
                // Sleeping before Show keeps the window handle from being created while the first
                // scan round runs.
                Thread.Sleep(showAfter);
                form.Show();
                job(form);
            }
            catch (Exception e)
            {
                failure = e;
            }
            // Module1's device table is static and shared by all tests, so every attached device
            // is detached here, even after a failure.
            foreach (var device in Module1.media_enum_devices()) form.slc.unregisterClient(device[1], device[2]);
            form.Close();
        });
        // WinForms controls and modal dialogs need a single-threaded apartment.
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        thread.Join();
        if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
    }

    // opens the Local Devices tab
    private static ListView localDevices(Form1 form)
    {
        find<TabControl>(form, "tabControl1").SelectedIndex = 1;
        return find<ListView>(form, "listView2");
    }

    // answers the next dialog that the form opens, with the text typed into its box where it has one
    private static void answer(DialogResult result, string typed = null)
    {
        // This timer ticks only while the thread pumps messages, for example inside a dialog's
        // modal loop. It disposes itself on the first modal form it finds, so it answers only one
        // dialog.
        var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (sender, e) =>
        {
            var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
            if (dialog == null) return;
            timer.Dispose();
            foreach (var box in dialog.Controls.OfType<TextBox>()) box.Text = typed;
            dialog.DialogResult = result;
        };
        timer.Start();
    }

    private static void waitFor(Func<bool> done)
    {
        // Waits up to 10 s, pumping messages so scan updates and timers can run. The final assert
        // fails the test if the condition never held.
        var end = DateTime.Now.AddSeconds(10);
        while (!done() && DateTime.Now < end)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
        Assert.True(done());
    }

    /// <summary>
    /// Controls.Find also searches nested containers. Single throws when the name matches no
    /// control or more than one.
    /// </summary>
    private static T find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

    private static string[] cells(ListViewItem item) => item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray();
}
