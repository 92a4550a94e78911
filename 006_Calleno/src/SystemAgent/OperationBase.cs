/*
 * Base for one operation mode: it tracks the mode and its first, last and active page ids, and
 * reports changes through two events instead of showing pages itself. PageChange subscribers
 * receive a page id with the current mode and optional data, and decide what to display.
 * ModeChange asks subscribers to switch to another mode. Enter starts a mode by clearing the
 * success flag and raising PageChange for the first page; subclasses supply DoNext and DoBack. The
 * page ids must be set before Enter, and the active page only changes while a PageChange
 * subscriber is attached.
 */
namespace SystemAgent
{
    public class OperationBase
    {
        #region Event Handler

        /// <summary>
        /// Page 變更副程式，可由它來決定所站顯示的畫面
        /// </summary>

        public delegate void PageChangeEventHandler(EPageId PageId, EOperation OpMode, object[] data);


        PageChangeEventHandler PageChangeEvent;


        /// <summary>
        /// Operation Mode 變更副程式，用來決定下個操作模式
        /// </summary>

        public delegate void ModeChangeEventHandler(EOperation OpMode);


        ModeChangeEventHandler ModeChangeEvent;



        /// <summary>
        /// Page 變更副程式，可由它來決定所站顯示的畫面
        /// </summary>

        public event PageChangeEventHandler PageChange
        {
            // Synchronized makes add and remove lock on this instance, so concurrent subscriptions
            // do not overwrite each other's handlers.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { PageChangeEvent += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { PageChangeEvent -= value; }
        }


        /// <summary>
        /// Operation Mode 變更副程式，用來決定下個操作模式
        /// </summary>

        public event ModeChangeEventHandler ModeChange
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { ModeChangeEvent += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { ModeChangeEvent -= value; }
        }


        #endregion

        #region  Members

        /// <summary>
        /// Reset to false on every Enter.
        /// </summary>
        protected bool m_bProcessSuccess;

        protected EOperation m_Operation;
        protected EOperation m_NextOperation;

        /// <summary>
        /// Only firePageChange updates this, and only when a handler is attached; isFirstPage and
        /// isLastPage compare against it.
        /// </summary>
        protected EPageId m_ActivePageId;

        protected EPageId m_FirstPageId;


        protected EPageId m_LastPageId;



        #endregion

        #region Properties

        /// <summary>
        /// Operation Mode
        /// </summary>

        public EOperation OpMode
        {
            get { return m_Operation; }
        }


        #endregion


        #region Methods

        /// <summary>
        /// 進入Operation Mode所定宜的功能，一般為Show Form
        /// </summary>

        public virtual void Enter()
        {
            m_bProcessSuccess = false;
            firePageChange(m_FirstPageId,null);
        }

        /// <summary>
        /// 執行Operation Mode 定宜的第一個功能
        /// </summary>

        public virtual void DoNext()
        {
        }

        /// <summary>
        /// 離開Operation Mode 定宜的功能，一般為Close Form
        /// </summary>

        public virtual void DoBack()
        {
        }

        /// <summary>
        /// 是否為此Operation Mode的第一個畫面
        /// </summary>

        protected bool isFirstPage()
        {
            if (m_ActivePageId == m_FirstPageId)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 是否為此Operation Mode的最後一個畫面
        /// </summary>

        protected bool isLastPage()
        {
            if (m_ActivePageId == m_LastPageId)
            {
                return true;
            }
            return false;
        }

        // Callers pass the page data as separate arguments; with the page id alone the page gets null data.
        protected void firePageChange(EPageId PageId) { firePageChange(PageId, null); }

        /// <summary>
        /// With no PageChange subscriber nothing happens and the active page id stays as it was.
        /// Because data is params, firePageChange(id, a, b) passes a two-item array, while a null
        /// argument passes null as the array itself.
        /// </summary>
        protected void firePageChange(EPageId PageId, params object[] data)
        {
            if (PageChangeEvent != null)
            {
                m_ActivePageId = PageId;
                PageChangeEvent(PageId, m_Operation, data);
            }
        }


        /// <summary>
        /// NextOpMode is not stored; with no subscriber the request is dropped.
        /// </summary>
        protected void fireModeChange(EOperation NextOpMode)
        {
            if (ModeChangeEvent != null)
            {
                ModeChangeEvent(NextOpMode);
            }
        }


        #endregion

    }
}
