/*
 * Defines two MvvmCross messenger messages: one signals that an NTRIP table was selected, and the
 * other carries the index of a record to select.
 */
using MvvmCross.Plugin.Messenger;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.Messages
{
	public class NTRIPTableSelectedMessage : MvxMessage
	{
		public NTRIPTableSelectedMessage(object sender) : base(sender)
		{
		}
	}

	public class SelectNTRIPTableRecordMessage : MvxMessage
	{
		public int SelectedIndex
		{
			get;
			private set;
		}

		/// <summary>
		/// The index is stored as given; no range check happens here.
		/// </summary>
		public SelectNTRIPTableRecordMessage(object sender, int index) : base(sender)
		{
			SelectedIndex = index;
		}
	}
}
