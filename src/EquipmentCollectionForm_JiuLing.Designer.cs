namespace EquipmentCollectionForm
{
    partial class EquipmentCollectionForm_JiuLing
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btnWB = new System.Windows.Forms.Button();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.Time_CLHB = new System.Windows.Forms.Timer(this.components);
            this.label6 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnWB
            // 
            this.btnWB.Location = new System.Drawing.Point(139, 94);
            this.btnWB.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnWB.Name = "btnWB";
            this.btnWB.Size = new System.Drawing.Size(129, 47);
            this.btnWB.TabIndex = 15;
            this.btnWB.Text = "设备数采中";
            this.btnWB.UseVisualStyleBackColor = true;
            this.btnWB.Click += new System.EventHandler(this.btnWB_Click);
            // 
            // timer
            // 
            this.timer.Enabled = true;
            this.timer.Interval = 60000;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // Time_CLHB
            // 
            this.Time_CLHB.Enabled = true;
            this.Time_CLHB.Interval = 300000;
            this.Time_CLHB.Tick += new System.EventHandler(this.Time_CLHB_Tick);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(42, 18);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(0, 15);
            this.label6.TabIndex = 31;
            // 
            // EquipmentCollectionForm_JiuLing
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(445, 251);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.btnWB);
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.Name = "EquipmentCollectionForm_JiuLing";
            this.Text = "·";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.EquipmentCollectionForm_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnWB;
        private System.Windows.Forms.Timer Time_CLHB;
        private System.Windows.Forms.Timer timer;
        private System.Windows.Forms.Label label6;
    }
}
