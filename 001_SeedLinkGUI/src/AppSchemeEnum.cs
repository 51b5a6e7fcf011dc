using System.Data.Common;
using System.Drawing.Drawing2D;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using dg.SeedLinkClient;
using dg.SeedLinkClient.BaseClasses;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.Painting.Effects;
using Newtonsoft.Json;
using Telerik.WinControls;
using Telerik.WinControls.Layouts;
using Telerik.WinControls.UI;
using Telerik.WinControls.UI.Docking;
using Telerik.WinControls.UI.Localization;

namespace SeedLinkGUI
{
	/// <summary>
	/// Members take the implicit values 0, 1 and 2, so Light is also default(AppSchemeEnum);
	/// reordering changes the number behind each name.
	/// </summary>
	public enum AppSchemeEnum
	{
		[DefaultEnumValue]
		Light_Dorberen2024,
		Gray_Dorberen2024,
		Dark_Dorberen2024
	};
}
