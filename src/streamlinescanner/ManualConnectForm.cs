/*
 * Modal dialog that asks for an address as IP or IP:port. getIPAddress returns the typed text only
 * after an OK close, and an empty string otherwise.
 */
using System.Windows.Forms;

namespace StreamlineScanner
{
    public class ManualConnectForm : Form
    {
        private Label label1;

        private TextBox textBox1;

        private Button okButton;

        private Button cancelButton;

        public ManualConnectForm()
        {
            InitializeComponent();
        }

        public string getIPAddress() => DialogResult == DialogResult.OK ? textBox1.Text : "";

        public void InitializeComponent()
        {
            label1 = new Label();
            textBox1 = new TextBox();
            okButton = new Button();
            cancelButton = new Button();
            SuspendLayout();
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(12, 12);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(85, 17);
            label1.TabIndex = 3;
            label1.Text = "IP or IP:port";
            textBox1.Location = new System.Drawing.Point(15, 36);
            textBox1.Name = "textBox1";
            textBox1.Size = new System.Drawing.Size(257, 22);
            textBox1.TabIndex = 0;
            okButton.DialogResult = DialogResult.OK;
            okButton.Location = new System.Drawing.Point(64, 70);
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(100, 28);
            okButton.TabIndex = 1;
            okButton.Text = "OK";
            okButton.UseVisualStyleBackColor = true;
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new System.Drawing.Point(172, 70);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(100, 28);
            cancelButton.TabIndex = 2;
            cancelButton.Text = "Cancel";
            cancelButton.UseVisualStyleBackColor = true;
            AcceptButton = okButton;
            CancelButton = cancelButton;
            AutoScaleDimensions = new System.Drawing.SizeF(8f, 16f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(287, 110);
            Controls.Add(label1);
            Controls.Add(textBox1);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ManualConnectForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Enter IP manually";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
