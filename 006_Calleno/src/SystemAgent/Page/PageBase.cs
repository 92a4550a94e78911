/*
 * Base tab page that keeps its page id and adds the Esc and F11 pictures and the Back and Next
 * buttons, placed through UIUtility scaling. The constructor calls the virtual
 * InitializeComponent, so a subclass override runs before the subclass constructor body and must
 * call this version to get the shared controls.
 */
#region Using directives

using System.Drawing;
using System.Windows.Forms;

#endregion

namespace SystemAgent.Page
{
    public class PageBase : TabPage
    {
        #region Constants

        public Button btnBack;
        public Button btnNext;

        protected PictureBox pbxEsc = null;
        protected PictureBox pbxF11 = null;

        protected Label lblPageHint;

        #endregion

        #region Memeber Variables

        protected EPageId m_PageId;

        #endregion

        #region Constructor & Destructor
        public PageBase(EPageId pgId)
        {
            m_PageId = pgId;
            InitializeComponent();
        }

        #endregion
        #region Methods

        public virtual void InitializeComponent()
        {
            pbxEsc = new PictureBox();
            pbxEsc.BackColor = UIUtility._Color.PageBack;
            pbxEsc.Location = UIUtility._Screen.AutoLocation(5, 470);
            pbxEsc.Size = UIUtility._Screen.AutoSize(70, 30);
            pbxEsc.Image = global::SystemAgent.Properties.Resources.Esc;
            this.Controls.Add(pbxEsc);

            pbxF11 = new PictureBox();
            pbxF11.BackColor = UIUtility._Color.PageBack;
            pbxF11.Location = UIUtility._Screen.AutoLocation(720, 470);
            pbxF11.Size = UIUtility._Screen.AutoSize(70, 30);
            pbxF11.Image = global::SystemAgent.Properties.Resources.F11;
            this.Controls.Add(pbxF11);

            //上一步
            btnBack = new Button();
            btnBack.Name = "Back";
            btnBack.Location = UIUtility._Screen.AutoLocation(75, 475);
            btnBack.BackColor = UIUtility._Color.PageBack;
            btnBack.Size = UIUtility._Screen.AutoSize(150, 25);
            btnBack.Text = "上一步(Previous)";
            btnBack.Font = UIUtility._Font.Arial_12B;
            this.Controls.Add(btnBack);

            //下一步
            btnNext = new Button();
            btnNext.Name = "Next";
            btnNext.Location = UIUtility._Screen.AutoLocation(570, 475);
            btnNext.BackColor = UIUtility._Color.PageBack;
            btnNext.Size = UIUtility._Screen.AutoSize(150, 25);
            btnNext.Text = "下一步(Next)";
            btnNext.Font = UIUtility._Font.Arial_12B;
            this.Controls.Add(btnNext);
        }

        /// <summary>
        /// Form 準時現示，設定個州件的Visible 屬性，以現示正在處理的EOperation 所對應的畫面
        /// </summary>

        public virtual void Layout(EOperation OpMode, object[] data)
        {

        }

        #endregion
    }
}
