namespace LormeDor.Plugin.Back.SmartKiosk.GeneralSettings
{
    partial class AutoAddingDishForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.saveButton = new System.Windows.Forms.Button();
            this.dishToAddComboBox = new System.Windows.Forms.ComboBox();
            this.typeComboBox = new System.Windows.Forms.ComboBox();
            this.dishComboBox = new System.Windows.Forms.ComboBox();
            this.dishToAddLabel = new System.Windows.Forms.Label();
            this.typeLabel = new System.Windows.Forms.Label();
            this.amountLabel = new System.Windows.Forms.Label();
            this.dishLabel = new System.Windows.Forms.Label();
            this.amountTextBox = new System.Windows.Forms.TextBox();
            this.ForEveryDishcheckBox = new System.Windows.Forms.CheckBox();
            this.sizeComboBox = new System.Windows.Forms.ComboBox();
            this.sizeLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // saveButton
            // 
            this.saveButton.Location = new System.Drawing.Point(341, 168);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(113, 23);
            this.saveButton.TabIndex = 1;
            this.saveButton.Text = "Save";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new System.EventHandler(this.SaveButton_Click);
            // 
            // dishToAddComboBox
            // 
            this.dishToAddComboBox.FormattingEnabled = true;
            this.dishToAddComboBox.Location = new System.Drawing.Point(143, 13);
            this.dishToAddComboBox.Name = "dishToAddComboBox";
            this.dishToAddComboBox.Size = new System.Drawing.Size(311, 21);
            this.dishToAddComboBox.TabIndex = 2;
            this.dishToAddComboBox.SelectedIndexChanged += new System.EventHandler(this.dishToAddComboBox_SelectedIndexChanged);
            // 
            // typeComboBox
            // 
            this.typeComboBox.FormattingEnabled = true;
            this.typeComboBox.Location = new System.Drawing.Point(143, 85);
            this.typeComboBox.Name = "typeComboBox";
            this.typeComboBox.Size = new System.Drawing.Size(311, 21);
            this.typeComboBox.TabIndex = 3;
            this.typeComboBox.SelectedIndexChanged += new System.EventHandler(this.typeComboBox_SelectedIndexChanged);
            // 
            // dishComboBox
            // 
            this.dishComboBox.FormattingEnabled = true;
            this.dishComboBox.Location = new System.Drawing.Point(143, 125);
            this.dishComboBox.Name = "dishComboBox";
            this.dishComboBox.Size = new System.Drawing.Size(311, 21);
            this.dishComboBox.TabIndex = 4;
            // 
            // dishToAddLabel
            // 
            this.dishToAddLabel.AutoSize = true;
            this.dishToAddLabel.Location = new System.Drawing.Point(12, 16);
            this.dishToAddLabel.Name = "dishToAddLabel";
            this.dishToAddLabel.Size = new System.Drawing.Size(61, 13);
            this.dishToAddLabel.TabIndex = 5;
            this.dishToAddLabel.Text = "Dish to add";
            // 
            // typeLabel
            // 
            this.typeLabel.AutoSize = true;
            this.typeLabel.Location = new System.Drawing.Point(12, 93);
            this.typeLabel.Name = "typeLabel";
            this.typeLabel.Size = new System.Drawing.Size(31, 13);
            this.typeLabel.TabIndex = 6;
            this.typeLabel.Text = "Type";
            // 
            // amountLabel
            // 
            this.amountLabel.AutoSize = true;
            this.amountLabel.Location = new System.Drawing.Point(12, 54);
            this.amountLabel.Name = "amountLabel";
            this.amountLabel.Size = new System.Drawing.Size(43, 13);
            this.amountLabel.TabIndex = 7;
            this.amountLabel.Text = "Amount";
            // 
            // dishLabel
            // 
            this.dishLabel.AutoSize = true;
            this.dishLabel.Location = new System.Drawing.Point(12, 133);
            this.dishLabel.Name = "dishLabel";
            this.dishLabel.Size = new System.Drawing.Size(28, 13);
            this.dishLabel.TabIndex = 8;
            this.dishLabel.Text = "Dish";
            // 
            // amountTextBox
            // 
            this.amountTextBox.Location = new System.Drawing.Point(143, 47);
            this.amountTextBox.Name = "amountTextBox";
            this.amountTextBox.Size = new System.Drawing.Size(57, 20);
            this.amountTextBox.TabIndex = 9;
            this.amountTextBox.Text = "0,000";
            this.amountTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.amountTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.amountTextBox_KeyPress);
            // 
            // ForEveryDishcheckBox
            // 
            this.ForEveryDishcheckBox.AutoSize = true;
            this.ForEveryDishcheckBox.Location = new System.Drawing.Point(143, 168);
            this.ForEveryDishcheckBox.Name = "ForEveryDishcheckBox";
            this.ForEveryDishcheckBox.Size = new System.Drawing.Size(92, 17);
            this.ForEveryDishcheckBox.TabIndex = 10;
            this.ForEveryDishcheckBox.Text = "For every dish";
            this.ForEveryDishcheckBox.UseVisualStyleBackColor = true;
            // 
            // sizeComboBox
            // 
            this.sizeComboBox.FormattingEnabled = true;
            this.sizeComboBox.Location = new System.Drawing.Point(302, 47);
            this.sizeComboBox.Name = "sizeComboBox";
            this.sizeComboBox.Size = new System.Drawing.Size(152, 21);
            this.sizeComboBox.TabIndex = 11;
            // 
            // sizeLabel
            // 
            this.sizeLabel.AutoSize = true;
            this.sizeLabel.Location = new System.Drawing.Point(257, 50);
            this.sizeLabel.Name = "sizeLabel";
            this.sizeLabel.Size = new System.Drawing.Size(27, 13);
            this.sizeLabel.TabIndex = 12;
            this.sizeLabel.Text = "Size";
            // 
            // AutoAddingDishForm
            // 
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(505, 209);
            this.Controls.Add(this.sizeLabel);
            this.Controls.Add(this.sizeComboBox);
            this.Controls.Add(this.ForEveryDishcheckBox);
            this.Controls.Add(this.amountTextBox);
            this.Controls.Add(this.dishLabel);
            this.Controls.Add(this.amountLabel);
            this.Controls.Add(this.typeLabel);
            this.Controls.Add(this.dishToAddLabel);
            this.Controls.Add(this.dishComboBox);
            this.Controls.Add(this.typeComboBox);
            this.Controls.Add(this.dishToAddComboBox);
            this.Controls.Add(this.saveButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "AutoAddingDishForm";
            this.Text = "Automatic addition of dishes";
            this.Load += new System.EventHandler(this.AutoAddingDishForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button saveButton;
        private System.Windows.Forms.ComboBox dishToAddComboBox;
        private System.Windows.Forms.ComboBox typeComboBox;
        private System.Windows.Forms.ComboBox dishComboBox;
        private System.Windows.Forms.Label dishToAddLabel;
        private System.Windows.Forms.Label typeLabel;
        private System.Windows.Forms.Label amountLabel;
        private System.Windows.Forms.Label dishLabel;
        private System.Windows.Forms.TextBox amountTextBox;
        private System.Windows.Forms.CheckBox ForEveryDishcheckBox;
        private System.Windows.Forms.ComboBox sizeComboBox;
        private System.Windows.Forms.Label sizeLabel;
    }
}
