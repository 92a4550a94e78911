using SystemAgent.Page;

namespace SystemAgent
{
    // <Summary>
    //  Operation INFO
    //      .show information
    // </Summary>
    public class OperationInfo : OperationBase
    {
        private PageInfo    m_PageInfo;

        public OperationInfo()
        {
            m_Operation = EOperation.INFO;
            m_PageInfo = (PageInfo)PageManager.GetPage( EPageId.INFO );

            m_FirstPageId = EPageId.INFO;
            m_LastPageId = EPageId.INFO;

            m_NextOperation = EOperation.MAIN;
        }

        public override void DoNext()
        {
            // The info operation has a single page, so Next leaves it straight away for the main
            // operation.
            if( isLastPage() )
            {
                fireModeChange( m_NextOperation );

            }//if( isLastPage() )

        }//public override void DoNext()

        public override void DoBack()
        {
            // Back also returns to the main operation, the same target as Next.
            if( isFirstPage() )
            {
                fireModeChange( m_NextOperation );

            }//if( isFirstPage() )

        }//public override void DoBack()
    }
}
