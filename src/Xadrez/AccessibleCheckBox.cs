/*
 * A Windows Forms check box whose appearance the operating system draws.
 */
using System.Windows.Forms;

namespace Xadrez {
	internal sealed class AccessibleCheckBox : CheckBox {
		public AccessibleCheckBox () {
			FlatStyle = FlatStyle.System;
		}
	}
}
