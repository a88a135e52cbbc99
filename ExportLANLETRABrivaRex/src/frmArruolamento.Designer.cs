namespace ExportLANLETRABrivaRex
{
    partial class frmArruolamento
    {
        private System.ComponentModel.IContainer components;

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
            this.lblCentro = new System.Windows.Forms.Label();
            this.lblUltimoArruolamento = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.btnArruola = new System.Windows.Forms.Button();
            this.btnChiudi = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblCentro
            // 
            this.lblCentro.AutoSize = true;
            this.lblCentro.Location = new System.Drawing.Point(12, 12);
            this.lblCentro.Name = "lblCentro";
            this.lblCentro.Text = "Centro:";
            // 
            // lblUltimoArruolamento
            // 
            this.lblUltimoArruolamento.Location = new System.Drawing.Point(12, 40);
            this.lblUltimoArruolamento.Name = "lblUltimoArruolamento";
            this.lblUltimoArruolamento.Size = new System.Drawing.Size(460, 140);
            this.lblUltimoArruolamento.Text = "Nessun arruolamento precedente.";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(12, 190);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(460, 23);
            this.progressBar1.Visible = false;
            // 
            // btnArruola
            // 
            this.btnArruola.Location = new System.Drawing.Point(316, 225);
            this.btnArruola.Name = "btnArruola";
            this.btnArruola.Size = new System.Drawing.Size(75, 23);
            this.btnArruola.TabIndex = 0;
            this.btnArruola.Text = "Arruola";
            this.btnArruola.UseVisualStyleBackColor = true;
            this.btnArruola.Click += new System.EventHandler(this.btnArruola_Click);
            // 
            // btnChiudi
            // 
            this.btnChiudi.Location = new System.Drawing.Point(397, 225);
            this.btnChiudi.Name = "btnChiudi";
            this.btnChiudi.Size = new System.Drawing.Size(75, 23);
            this.btnChiudi.TabIndex = 1;
            this.btnChiudi.Text = "Chiudi";
            this.btnChiudi.UseVisualStyleBackColor = true;
            this.btnChiudi.Click += new System.EventHandler(this.btnChiudi_Click);
            // 
            // frmArruolamento
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(484, 260);
            this.Controls.Add(this.lblCentro);
            this.Controls.Add(this.lblUltimoArruolamento);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.btnArruola);
            this.Controls.Add(this.btnChiudi);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmArruolamento";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Progetto Radar: Arruolamento pazienti";
            this.Load += new System.EventHandler(this.frmArruolamento_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lblCentro;
        private System.Windows.Forms.Label lblUltimoArruolamento;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Button btnArruola;
        private System.Windows.Forms.Button btnChiudi;
    }
}
