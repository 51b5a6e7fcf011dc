/*
 * Lists the three selectable appearance schemes, with the light scheme tagged by the
 * DefaultEnumValue attribute.
 */
using System.Data.Common;
using System.Drawing.Drawing2D;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Forms;

namespace SeedLinkGUI
{
	public enum AppSchemeEnum
	{
		[DefaultEnumValue]
		Light_Dorberen2024,
		Gray_Dorberen2024,
		Dark_Dorberen2024
	};
}
