using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace StreamlineScanner
{
    public partial class Form1 : Form
    {
        public delegate void EntryDelegate(string ip, string id, string devicename, string clients, string capabilities, string serial, string connected, ValueType update);

        public delegate void EntryDelDelegate(string ip, string id, string serial);

        private ListView listView2;

        private ManualConnectForm manualForm;

        public int page;

        public StreamlineConnect slc;

        public StreamlineScan scan;

        public ComboBox cbx;

        public ComboBox[] cbarray;

        private Label label1;

        private PictureBox aboutpictureBox1;

        private ColumnHeader filterMode;

        private ColumnHeader filterCapabilities;

        private TabPage tabPage4;

        private ListView listView3;

        private CheckBox checkBox1;

        private ColumnHeader columnHeader1;

        private Label label2;

        private Button button1;

        private Button manualConnectButton;

        private ColumnHeader filterDevicename;

        private ColumnHeader filterHost;

        private ColumnHeader filterPortID;

        private TabControl tabControl1;

        private TabPage tabPage1;

        private Button ConnectButton;

        private TabPage tabPage2;

        private ListView listView1;

        private ColumnHeader IP;

        private ColumnHeader ID;

        private ColumnHeader Devicename;

        private ColumnHeader Users;

        private ColumnHeader Capabilities;

        private ColumnHeader Serial;

        private ColumnHeader Connected;

        private Button CloseButton;

        private TabPage tabPage3;

        private IContainer components;

        public Form1()
        {
            var initialized = false;
            try
            {
                scan = null;
                cbarray = null;
                InitializeComponent();
                initialized = true;
            }
            finally
            {
                if (!initialized)
                {
                    base.Dispose(true);
                }
            }
        }

        public int setScanner(StreamlineScan scan)
        {
            this.scan = scan;
            return 0;
        }

        public int setSLC(StreamlineConnect slc)
        {
            this.slc = slc;
            return 0;
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposing)
            {
                base.Dispose(false);
                return;
            }
            try
            {
                ReleaseResources();
            }
            finally
            {
                base.Dispose(true);
            }
        }

        private void ReleaseResources()
        {
            scan?.stopscan();
            components?.Dispose();
        }

        public unsafe void delEntry(sbyte* ip, int id, sbyte* serial) => listView1.BeginInvoke(new EntryDelDelegate(setdelEntry), new object[]
        {
            new string(ip),
            Convert.ToString(id),
            new string(serial)
        });

        public void setdelEntry(string ip, string id, string serial)
        {
            var index = 0;
            foreach (ListViewItem item in listView1.Items)
            {
                if (item.SubItems[0].Text == ip && item.SubItems[1].Text == id)
                {
                    listView1.Items.RemoveAt(index);
                    break;
                }
                index++;
            }
        }

        public unsafe void addEntry(sbyte* ip, int id, sbyte* devicename, int clients, sbyte* capabilities,
            sbyte* serial, sbyte* connected, int update)
        {
            listView1.BeginInvoke(new EntryDelegate(setaddEntry), new object[]
            {
                new string(ip),
                Convert.ToString(id),
                new string(devicename),
                Convert.ToString(clients),
                new string(capabilities),
                new string(serial),
                new string(connected),
                update
            });
        }

        public void setaddEntry(string ip, string id, string devicename, string clients, string capabilities,
            string serial, string connected, ValueType update)
        {
            if ((int)update == 1)
            {
                foreach (ListViewItem item in listView1.Items)
                {
                    if (item.SubItems[0].Text == ip && item.SubItems[1].Text == id)
                    {
                        item.SubItems[3].Text = clients;
                        return;
                    }
                }
            }
            var newItem = new ListViewItem(ip);
            newItem.SubItems.Add(id);
            newItem.SubItems.Add(devicename);
            newItem.SubItems.Add(clients);
            newItem.SubItems.Add(capabilities);
            newItem.SubItems.Add(serial);
            newItem.SubItems.Add(connected);
            listView1.Items.Add(newItem);
        }

        public void InitializeComponent()
        {
            tabControl1 = new TabControl();
            tabPage1 = new TabPage();
            listView1 = new ListView();
            IP = new ColumnHeader();
            ID = new ColumnHeader();
            Devicename = new ColumnHeader();
            Users = new ColumnHeader();
            Capabilities = new ColumnHeader();
            Serial = new ColumnHeader();
            Connected = new ColumnHeader();
            tabPage2 = new TabPage();
            listView2 = new ListView();
            filterDevicename = new ColumnHeader();
            filterHost = new ColumnHeader();
            filterPortID = new ColumnHeader();
            filterMode = new ColumnHeader();
            filterCapabilities = new ColumnHeader();
            tabPage4 = new TabPage();
            label2 = new Label();
            listView3 = new ListView();
            columnHeader1 = new ColumnHeader();
            checkBox1 = new CheckBox();
            tabPage3 = new TabPage();
            label1 = new Label();
            aboutpictureBox1 = new PictureBox();
            CloseButton = new Button();
            ConnectButton = new Button();
            button1 = new Button();
            manualConnectButton = new Button();
            tabControl1.SuspendLayout();
            tabPage1.SuspendLayout();
            tabPage2.SuspendLayout();
            tabPage4.SuspendLayout();
            tabPage3.SuspendLayout();
            ((ISupportInitialize)aboutpictureBox1).BeginInit();
            SuspendLayout();
            tabControl1.Controls.Add(tabPage1);
            tabControl1.Controls.Add(tabPage2);
            tabControl1.Controls.Add(tabPage4);
            tabControl1.Controls.Add(tabPage3);
            tabControl1.Location = new System.Drawing.Point(1, 1);
            tabControl1.Margin = new Padding(4);
            tabControl1.Multiline = true;
            tabControl1.Name = "tabControl1";
            tabControl1.SelectedIndex = 0;
            tabControl1.Size = new System.Drawing.Size(956, 358);
            tabControl1.SizeMode = TabSizeMode.FillToRight;
            tabControl1.TabIndex = 0;
            tabControl1.SelectedIndexChanged += tabControl1_SelectedIndexChanged;
            tabControl1.TabIndexChanged += tabControl1_TabIndexChanged;
            tabPage1.Controls.Add(listView1);
            tabPage1.Location = new System.Drawing.Point(4, 25);
            tabPage1.Margin = new Padding(4);
            tabPage1.Name = "tabPage1";
            tabPage1.Padding = new Padding(4);
            tabPage1.Size = new System.Drawing.Size(948, 329);
            tabPage1.TabIndex = 0;
            tabPage1.Text = "Network Scan";
            tabPage1.UseVisualStyleBackColor = true;
            listView1.AutoArrange = false;
            listView1.Columns.AddRange(new[]
            {
                IP,
                ID,
                Devicename,
                Users,
                Capabilities,
                Serial,
                Connected
            });
            listView1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
            listView1.FullRowSelect = true;
            listView1.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            listView1.LabelWrap = false;
            listView1.Location = new System.Drawing.Point(11, 9);
            listView1.Margin = new Padding(4);
            listView1.MultiSelect = false;
            listView1.Name = "listView1";
            listView1.Size = new System.Drawing.Size(921, 296);
            listView1.TabIndex = 2;
            listView1.UseCompatibleStateImageBehavior = false;
            listView1.View = View.Details;
            listView1.SelectedIndexChanged += listView1_SelectedIndexChanged;
            listView1.DoubleClick += listView1_DoubleClick;
            IP.Text = "IP";
            IP.Width = 104;
            ID.Text = "ID";
            ID.Width = 33;
            Devicename.Text = "Devicename";
            Devicename.Width = 227;
            Users.Text = "Users";
            Users.Width = 45;
            Capabilities.Text = "Capabilities";
            Capabilities.Width = 87;
            Serial.Text = "Serial";
            Serial.Width = 120;
            Connected.Text = "Connected";
            Connected.Width = 69;
            tabPage2.Controls.Add(listView2);
            tabPage2.Location = new System.Drawing.Point(4, 25);
            tabPage2.Margin = new Padding(4);
            tabPage2.Name = "tabPage2";
            tabPage2.Padding = new Padding(4);
            tabPage2.Size = new System.Drawing.Size(948, 329);
            tabPage2.TabIndex = 1;
            tabPage2.Text = "Local Devices";
            tabPage2.UseVisualStyleBackColor = true;
            listView2.AutoArrange = false;
            listView2.Columns.AddRange(new[]
            {
                filterDevicename,
                filterHost,
                filterPortID,
                filterMode,
                filterCapabilities
            });
            listView2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
            listView2.FullRowSelect = true;
            listView2.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            listView2.Location = new System.Drawing.Point(11, 9);
            listView2.Margin = new Padding(4);
            listView2.MultiSelect = false;
            listView2.Name = "listView2";
            listView2.RightToLeftLayout = true;
            listView2.Size = new System.Drawing.Size(921, 296);
            listView2.TabIndex = 0;
            listView2.UseCompatibleStateImageBehavior = false;
            listView2.View = View.Details;
            listView2.ColumnWidthChanged += listView2_ColumnWidthChanged;
            listView2.ColumnWidthChanging += listView2_ColumnWidthChanging;
            listView2.SelectedIndexChanged += listView2_SelectedIndexChanged;
            listView2.DoubleClick += listView2_DoubleClick;
            filterDevicename.Text = "Devicename";
            filterDevicename.Width = 338;
            filterHost.Text = "Host";
            filterHost.Width = 161;
            filterPortID.Text = "PortID";
            filterPortID.Width = 78;
            filterMode.Text = "Devicemode";
            filterMode.Width = 111;
            filterCapabilities.Text = "filterCapabilities";
            filterCapabilities.Width = 0;
            tabPage4.Controls.Add(label2);
            tabPage4.Controls.Add(listView3);
            tabPage4.Controls.Add(checkBox1);
            tabPage4.Location = new System.Drawing.Point(4, 25);
            tabPage4.Margin = new Padding(4);
            tabPage4.Name = "tabPage4";
            tabPage4.Padding = new Padding(4);
            tabPage4.Size = new System.Drawing.Size(948, 329);
            tabPage4.TabIndex = 3;
            tabPage4.Text = "Local Server";
            tabPage4.UseVisualStyleBackColor = true;
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(739, 113);
            label2.Margin = new Padding(4, 0, 4, 0);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(116, 34);
            label2.TabIndex = 2;
            label2.Text = "Non Functional\r\nWork in progress\r\n";
            listView3.Columns.AddRange(new[]
            {
                columnHeader1
            });
            listView3.Location = new System.Drawing.Point(9, 7);
            listView3.Margin = new Padding(4);
            listView3.Name = "listView3";
            listView3.Size = new System.Drawing.Size(707, 310);
            listView3.TabIndex = 1;
            listView3.UseCompatibleStateImageBehavior = false;
            listView3.View = View.Details;
            columnHeader1.Text = "Devicename";
            columnHeader1.Width = 527;
            checkBox1.AutoSize = true;
            checkBox1.Location = new System.Drawing.Point(725, 20);
            checkBox1.Margin = new Padding(4);
            checkBox1.Name = "checkBox1";
            checkBox1.Size = new System.Drawing.Size(158, 21);
            checkBox1.TabIndex = 0;
            checkBox1.Text = "Enable Local Server";
            checkBox1.UseVisualStyleBackColor = true;
            tabPage3.Controls.Add(label1);
            tabPage3.Controls.Add(aboutpictureBox1);
            tabPage3.Location = new System.Drawing.Point(4, 25);
            tabPage3.Margin = new Padding(4);
            tabPage3.Name = "tabPage3";
            tabPage3.Padding = new Padding(4);
            tabPage3.Size = new System.Drawing.Size(948, 329);
            tabPage3.TabIndex = 2;
            tabPage3.Text = "About";
            tabPage3.UseVisualStyleBackColor = true;
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(285, 22);
            label1.Margin = new Padding(4, 0, 4, 0);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(356, 102);
            label1.TabIndex = 1;
            label1.Text =
                "StreamlineTV Scanner\r\n\r\n(C)opyright 2012-2015 Ralrevik \r\n\r\nBuild 2015-07-26\r\nIf you have any feedback or suggestion just let us know";
            label1.Click += label1_Click;
            aboutpictureBox1.Location = new System.Drawing.Point(25, 7);
            aboutpictureBox1.Margin = new Padding(4);
            aboutpictureBox1.Name = "aboutpictureBox1";
            aboutpictureBox1.Size = new System.Drawing.Size(252, 311);
            aboutpictureBox1.TabIndex = 0;
            aboutpictureBox1.TabStop = false;
            CloseButton.Location = new System.Drawing.Point(840, 367);
            CloseButton.Margin = new Padding(4);
            CloseButton.Name = "CloseButton";
            CloseButton.Size = new System.Drawing.Size(100, 28);
            CloseButton.TabIndex = 1;
            CloseButton.Text = "Close";
            CloseButton.UseVisualStyleBackColor = true;
            CloseButton.Click += Close_Click;
            ConnectButton.Location = new System.Drawing.Point(732, 367);
            ConnectButton.Margin = new Padding(4);
            ConnectButton.Name = "ConnectButton";
            ConnectButton.Size = new System.Drawing.Size(100, 28);
            ConnectButton.TabIndex = 0;
            ConnectButton.Text = "Connect";
            ConnectButton.UseVisualStyleBackColor = true;
            ConnectButton.Click += ConnectButton_Click;
            button1.Location = new System.Drawing.Point(17, 367);
            button1.Margin = new Padding(4);
            button1.Name = "button1";
            button1.Size = new System.Drawing.Size(100, 28);
            button1.TabIndex = 2;
            button1.Text = "Configure";
            button1.UseVisualStyleBackColor = true;
            manualConnectButton.Location = new System.Drawing.Point(125, 367);
            manualConnectButton.Name = "manualConnectButton";
            manualConnectButton.Size = new System.Drawing.Size(153, 28);
            manualConnectButton.TabIndex = 3;
            manualConnectButton.Text = "Enter IP manually";
            manualConnectButton.UseVisualStyleBackColor = true;
            manualConnectButton.Click += manualConnectButton_Click;
            AutoScaleDimensions = new System.Drawing.SizeF(8f, 16f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(956, 405);
            Controls.Add(manualConnectButton);
            Controls.Add(button1);
            Controls.Add(tabControl1);
            Controls.Add(ConnectButton);
            Controls.Add(CloseButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Margin = new Padding(4);
            MaximizeBox = false;
            Name = "Form1";
            Text = "Ralrevik StreamlineTV Scanner";
            tabControl1.ResumeLayout(false);
            tabPage1.ResumeLayout(false);
            tabPage2.ResumeLayout(false);
            tabPage4.ResumeLayout(false);
            tabPage4.PerformLayout();
            tabPage3.ResumeLayout(false);
            tabPage3.PerformLayout();
            ((ISupportInitialize)aboutpictureBox1).EndInit();
            ResumeLayout(false);
        }

        private void Close_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void ConnectButton_Click(object sender, EventArgs e)
        {
            if (page == 1)
            {
                var selectedItems = listView2.SelectedItems;
                if (selectedItems.Count > 0)
                {
                    var dialogResult = MessageBox.Show("Do you really want to disconnect the selected device from your system?", "Delete Entry",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                    if (dialogResult == DialogResult.Yes)
                    {
                        var enumerator = selectedItems.GetEnumerator();
                        if (enumerator.MoveNext())
                        {
                            do
                            {
                                var current = (ListViewItem)enumerator.Current;
                                if (slc.unregisterClient(current.SubItems[1].Text, current.SubItems[2].Text) == 0)
                                {
                                    listView2.Items.Remove(current);
                                    update_dropdownboxes();
                                }
                            }
                            while (enumerator.MoveNext());
                        }
                    }
                }
            }
            else
            {
                var selectedItems = listView1.SelectedItems;
                if (selectedItems.Count > 0)
                {
                    var dialogResult = MessageBox.Show("Do you want to connect the selected device to your system?", "Connect",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                    if (dialogResult == DialogResult.Yes)
                    {
                        var enumerator = selectedItems.GetEnumerator();
                        if (enumerator.MoveNext())
                        {
                            do
                            {
                                var current = (ListViewItem)enumerator.Current;
                                slc.registerClient(current.SubItems[0].Text, current.SubItems[1].Text);
                            }
                            while (enumerator.MoveNext());
                        }
                    }
                }
            }
        }

        private void listView1_DoubleClick(object sender, EventArgs e)
        {
            var selectedItems = listView1.SelectedItems;
            if (selectedItems.Count > 0)
            {
                var dialogResult = MessageBox.Show("Do you want to connect the selected device to your system?", "Connect",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                if (dialogResult == DialogResult.Yes)
                {
                    var enumerator = selectedItems.GetEnumerator();
                    if (enumerator.MoveNext())
                    {
                        do
                        {
                            var current = (ListViewItem)enumerator.Current;
                            slc.registerClient(current.SubItems[0].Text, current.SubItems[1].Text);
                        }
                        while (enumerator.MoveNext());
                    }
                }
            }
        }

        private void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void tabControl1_TabIndexChanged(object sender, EventArgs e)
        {
        }

        private void update_table(string[][] devices)
        {
            listView2.Items.Clear();
            foreach (var device in devices)
            {
                listView2.Items.Add(new ListViewItem(device));
            }
            update_dropdownboxes();
        }

        private void update_dropdownboxes()
        {
            if (cbarray != null)
            {
                foreach (var comboBox in cbarray)
                {
                    comboBox?.Dispose();
                }

                cbarray = null;
            }
            if (listView2.Items.Count > 0)
            {
                cbarray = new ComboBox[listView2.Items.Count];
            }
            if (0 < listView2.Items.Count)
            {
                var index = 0;
                do
                {
                    var rectangle = listView2.Items[index].SubItems[3].Bounds;
                    var capabilities = Convert.ToInt32(listView2.Items[index].SubItems[4].Text);
                    cbx = new ComboBox();
                    cbarray[index] = cbx;
                    if ((capabilities & 4) != 0)
                    {
                        cbx.Items.Add("DVB-C");
                    }
                    if ((capabilities & 2) != 0)
                    {
                        cbx.Items.Add("DVB-T");
                    }
                    if ((capabilities & 65536) != 0)
                    {
                        cbx.Items.Add("DVB-S/S2");
                    }
                    if ((capabilities & 128) != 0)
                    {
                        cbx.Items.Add("ATSC");
                    }
                    if ((capabilities & 8) != 0)
                    {
                        cbx.Items.Add("ISDB-T");
                    }
                    cbx.Text = listView2.Items[index].SubItems[3].Text;
                    cbx.Location = new System.Drawing.Point(rectangle.X, rectangle.Y);
                    cbx.Size = new System.Drawing.Size(rectangle.Width, rectangle.Bottom);
                    cbx.DropDownStyle = ComboBoxStyle.DropDownList;
                    cbx.Margin = new Padding(0);
                    cbx.Font = new System.Drawing.Font("Arial", 6.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
                    listView2.Controls.Add(cbx);
                    cbx.Show();
                    cbx.Visible = true;
                    cbx.SelectedIndexChanged += comboBox1_SelectedIndexChanged;
                    cbx.SelectionChangeCommitted += comboBox1_SelectionChangeCommitted;
                    index++;
                } while (index < listView2.Items.Count);
            }
        }

        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch (tabControl1.SelectedIndex)
            {
                case 0:
                    ConnectButton.Enabled = true;
                    ConnectButton.Text = "Connect";
                    page = 0;
                    break;
                case 1:
                    page = 1;
                    var devices = Module1.media_enum_devices();
                    update_table(devices);
                    ConnectButton.Enabled = false;
                    ConnectButton.Text = "Unload";
                    break;
                default:
                    page = tabControl1.SelectedIndex;
                    break;
            }
        }

        private void listView2_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listView2.SelectedItems.Count > 0)
            {
                ConnectButton.Enabled = true;
                return;
            }
            ConnectButton.Enabled = false;
        }

        private void listView2_DoubleClick(object sender, EventArgs e)
        {
            if (MessageBox.Show("Do you really want to disconnect the selected device from your system?",
                    "Delete Entry", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) !=
                DialogResult.Yes) return;
            var enumerator = listView2.SelectedItems.GetEnumerator();
            if (!enumerator.MoveNext()) return;
            do
            {
                var current = (ListViewItem)enumerator.Current;
                if (slc.unregisterClient(current.SubItems[1].Text, current.SubItems[2].Text) != 0) continue;
                listView2.Items.Remove(current);
                update_dropdownboxes();
            } while (enumerator.MoveNext());
        }

        private void listView2_ColumnWidthChanging(object sender, ColumnWidthChangingEventArgs e)
        {
            e.Cancel = true;
            e.NewWidth = listView2.Columns[e.ColumnIndex].Width;
        }

        private void listView2_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
        {
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void comboBox1_SelectionChangeCommitted(object sender, EventArgs e)
        {
            var index = 0;
            ComboBox comboBox = null;
            while (index < cbarray.Length)
            {
                if (cbarray[index] == sender)
                {
                    comboBox = cbarray[index];
                    break;
                }
                index++;
            }
            if (comboBox == null)
            {
                return;
            }
            if (MessageBox.Show(
                    "Do you really want to change the device mode to " + comboBox.Text + "?", Convert.ToString(index),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) ==
                DialogResult.Yes)
            {
                listView2.Items[index].SubItems[3].Text = comboBox.Text;
                foreach (var process in Process.GetProcessesByName("ehrecvr"))
                {
                    process.Kill();
                }
                foreach (var process in Process.GetProcessesByName("TvService"))
                {
                    process.Kill();
                }
                foreach (var process in Process.GetProcessesByName("dvbviewer"))
                {
                    process.Kill();
                }
                slc.UpdateDeviceMode(listView2.Items[index].SubItems[1].Text, listView2.Items[index].SubItems[2].Text,
                    listView2.Items[index].SubItems[3].Text);
            }
            else
            {
                comboBox.Text = listView2.Items[index].SubItems[3].Text;
            }
        }

        private void label1_Click(object sender, EventArgs e)
        {
        }

        private void manualConnectButton_Click(object sender, EventArgs e)
        {
            manualForm = new ManualConnectForm();
            manualForm.ShowDialog();
            var address = manualForm.getIPAddress();
            if (address != "")
            {
                string ip;
                string port;
                if (address.IndexOf(":") >= 0)
                {
                    port = address.Substring(address.IndexOf(":") + 1);
                    ip = address.Substring(0, address.IndexOf(":"));
                }
                else
                {
                    ip = address;
                    port = "0";
                }
                slc.registerClient(ip, port);
            }
        }
    }
}
