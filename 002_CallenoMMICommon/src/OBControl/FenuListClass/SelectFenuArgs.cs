/*
 * Event arguments for picking a Fenu entry; the constructor sets only nFenuIndex, so szFenuTitle
 * and szFenuAction stay null until a handler assigns them.
 */
using System;

namespace Calleno.MMICommon.OBControl.FenuListClass
{
	/// <summary>
	/// SelectFenuArgs
	/// </summary>
	public class SelectFenuArgs : System.EventArgs
	{

		//**********************************
		// Variable Declaration
		//**********************************
		
        public int nFenuIndex;
		
        public string szFenuTitle;
		
        public string szFenuAction;


		//**********************************
		// Constructor
		//**********************************
		public SelectFenuArgs(int SelectItem)
		{
			nFenuIndex= SelectItem;
		}

	}
}
