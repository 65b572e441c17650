namespace DrasaVia {
    partial class DlgRegister {
        /// <summary>
        /// 필수 디자이너 변수입니다.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 사용 중인 모든 리소스를 정리합니다.
        /// </summary>
        /// <param name="disposing">관리되는 리소스를 삭제해야 하면 true이고, 그렇지 않으면 false입니다.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form 디자이너에서 생성한 코드

        /// <summary>
        /// 디자이너 지원에 필요한 메서드입니다.
        /// 이 메서드의 내용을 코드 편집기로 수정하지 마세요.
        /// </summary>
        private void InitializeComponent() {
            this._btn_regist = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _btn_regist
            // 
            this._btn_regist.Location = new System.Drawing.Point(368, 46);
            this._btn_regist.Name = "_btn_regist";
            this._btn_regist.Size = new System.Drawing.Size(75, 23);
            this._btn_regist.TabIndex = 0;
            this._btn_regist.Text = "등록";
            this._btn_regist.UseVisualStyleBackColor = true;
            this._btn_regist.Click += new System.EventHandler(this._btn_regist_Click);
            // 
            // DlgRegister
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(503, 199);
            this.Controls.Add(this._btn_regist);
            this.Name = "DlgRegister";
            this.Text = "DlgRegister";
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button _btn_regist;
    }
}
