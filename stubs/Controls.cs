// Stand-in for the vendor framework's web controls (Welririx.UI.Web.Controls): the controls the views
// use, derived from the real System.Web controls, the grid and tree states, and the page commands a
// page queues for the browser. Not the vendor's code.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.Core.Data.Paging;
using Welririx.UI.Web;

namespace Welririx.UI.Web.Controls
{
	public class Page : System.Web.UI.Page
	{
		internal Window Window { get; set; }

		public Result AddCommand(PageCommand command)
		{
			return Window.Host.AddCommand(Window, command);
		}
	}

	/// <summary>A command queued for the browser; the host prints it and applies its effect.</summary>
	public abstract class PageCommand
	{
		internal virtual void Apply(Window window)
		{
		}
	}

	/// <summary>
	/// An edit box: its value is typed by its Format attribute (Text, Date, Currency, Integer). Bind,
	/// Required and Format are markup attributes.
	/// </summary>
	public class EditBox : TextBox
	{
		public enum TextFormats
		{
			Text,
			Integer,
			Currency,
			Date,
		}

		public bool ShowPopupWhenDisabled { get; set; }
	}

	public class TextTemplate : WebControl
	{
	}

	public class UserControlContainer : WebControl
	{
	}

	public class Button : System.Web.UI.WebControls.Button
	{
	}

	public class GroupArea : Panel
	{
	}

	public class CheckBox : System.Web.UI.WebControls.CheckBox
	{
	}

	public class RadioButton : System.Web.UI.WebControls.RadioButton
	{
	}

	/// <summary>A drop-down whose items are the comma separated Values attribute.</summary>
	public class DropDownBox : DropDownList
	{
		public string Values
		{
			set
			{
				foreach (string item in value.Split(','))
				{
					Items.Add(item.Trim());
				}
			}
		}
	}

	/// <summary>Adds controls to a group area at run time.</summary>
	public class DynamicGUI
	{
		private readonly GroupArea area;
		private System.Web.UI.Control parent;

		public DynamicGUI(GroupArea parent)
		{
			area = parent;
			this.parent = parent;
		}

		public void SetToDefaultParent()
		{
			parent = area;
		}

		public Result AddRadioButton(System.Web.UI.WebControls.RadioButton radioButton)
		{
			parent.Controls.Add(radioButton);
			return Result.Success;
		}
	}

	#region Grid
	public abstract class GridColumnBase
	{
	}

	public class GridColumn : GridColumnBase
	{
		public GridColumn(string id, string caption, string bind)
		{
			ID = id;
			Caption = caption;
			Bind = bind;
			AllowSort = true;
		}

		public string ID { get; private set; }

		public string Caption { get; private set; }

		/// <summary>The property path (bound data) or column name (pager data) of the cells.</summary>
		public string Bind { get; private set; }

		public EditBox.TextFormats Format { get; set; }

		public Unit Width { get; set; }

		public int DecimalPlaces { get; set; }

		public bool HideAlways { get; set; }

		public bool ConvertNullRecs { get; set; }

		public string ZoomColumn { get; set; }

		public string Zoom { get; set; }

		public bool AllowSort { get; set; }
	}

	/// <summary>Sub-columns over a child collection of each row.</summary>
	public class GridSubColumnBind : GridColumnBase
	{
		private readonly List<GridColumn> columns = new List<GridColumn>();

		public string Bind { get; set; }

		public List<GridColumn> Columns
		{
			get { return columns; }
		}
	}

	public delegate void GridRenderDelegate(GridState grid);

	/// <summary>The state of a grid kept between requests: rows, selection, cell colours, data source.</summary>
	public class GridState
	{
		public class GridCell
		{
			public object Value { get; internal set; }
		}

		public class GridCellCollection : Dictionary<string, GridCell>
		{
			public GridCellCollection()
				: base(StringComparer.OrdinalIgnoreCase)
			{
			}

			public new GridCell this[string columnId]
			{
				get
				{
					GridCell cell;
					return TryGetValue(columnId, out cell) ? cell : null;
				}
			}

			public GridCell GetByInternalColumnID(string internalColumnId)
			{
				return this[internalColumnId];
			}
		}

		public class GridRow
		{
			private readonly GridCellCollection cells = new GridCellCollection();

			public GridCellCollection Cells
			{
				get { return cells; }
			}

			internal List<GridRow> SubRows { get; set; }
		}

		private readonly List<GridRow> selectedRows = new List<GridRow>();

		internal GridState(Grid grid)
		{
			Grid = grid;
			Rows = new List<GridRow>();
			Colours = new Dictionary<string, string>();
		}

		internal Grid Grid { get; private set; }

		internal List<GridRow> Rows { get; private set; }

		/// <summary>Cell colours by "rowKey/columnId".</summary>
		internal Dictionary<string, string> Colours { get; private set; }

		internal bool NeedsLoad { get; set; }

		public List<GridRow> SelectedRows
		{
			get { return selectedRows; }
		}

		public List<GridColumn> Columns
		{
			get { return Grid.Columns.OfType<GridColumn>().ToList(); }
		}

		public GridColumn PrimaryColumn
		{
			get { return Columns.FirstOrDefault(c => c.ID == Grid.Attributes["PrimaryColumn"]); }
		}

		public object DataSource { get; internal set; }

		public GridRenderDelegate OnRender { get; set; }

		public Result Refresh(bool reload = true)
		{
			NeedsLoad = true;
			return Result.Success;
		}

		public void AddData(IPager pager)
		{
			DataSource = pager;
			NeedsLoad = true;
		}

		public void ClearSelections()
		{
			selectedRows.Clear();
		}

		public void ClearCellAttributes()
		{
			Colours.Clear();
		}

		public void SetCellBackground(string rowKey, string columnId, Color color)
		{
			SetColour(rowKey, columnId, "background " + ColorTranslator.ToHtml(color));
		}

		public void SetCellForeground(string rowKey, string columnId, Color color)
		{
			SetColour(rowKey, columnId, "text " + ColorTranslator.ToHtml(color));
		}

		private void SetColour(string rowKey, string columnId, string colour)
		{
			string key = rowKey + "/" + columnId, old;
			Colours[key] = Colours.TryGetValue(key, out old) && !old.StartsWith(colour.Split(' ')[0]) ? old + ", " + colour : colour;
		}

		/// <summary>The key of a row: its primary column's value.</summary>
		internal string KeyOf(GridRow row)
		{
			GridCell cell = PrimaryColumn == null ? null : row.Cells[PrimaryColumn.ID];
			return cell == null ? null : Converter.CastToString(cell.Value);
		}

		/// <summary>Reads the rows again: a pager fetches its page, bound data is enumerated.</summary>
		internal void Load(object boundData)
		{
			Rows.Clear();
			selectedRows.Clear();
			DataViewPager pager = DataSource as DataViewPager;
			if (pager != null)
			{
				pager.Fetch();
				foreach (System.Data.DataRow dataRow in pager.Table.DataTable.Rows)
				{
					GridRow row = new GridRow();
					foreach (System.Data.DataColumn column in dataRow.Table.Columns)
					{
						((Dictionary<string, GridCell>)row.Cells)[column.ColumnName] = new GridCell { Value = dataRow[column] };
					}
					Rows.Add(row);
				}
			}
			else if (boundData is System.Collections.IEnumerable)
			{
				DataSource = boundData;
				foreach (object item in (System.Collections.IEnumerable)boundData)
				{
					Rows.Add(RowOf(item, Grid.Columns));
				}
			}
			NeedsLoad = false;
			if (OnRender != null)
			{
				OnRender(this);
			}
		}

		private static GridRow RowOf(object item, IEnumerable<GridColumnBase> columns)
		{
			GridRow row = new GridRow();
			foreach (GridColumnBase column in columns)
			{
				GridColumn cellColumn = column as GridColumn;
				GridSubColumnBind sub = column as GridSubColumnBind;
				if (cellColumn != null)
				{
					((Dictionary<string, GridCell>)row.Cells)[cellColumn.ID] = new GridCell { Value = Binder.Eval(item, cellColumn.Bind ?? cellColumn.ID) };
				}
				else if (sub != null)
				{
					row.SubRows = new List<GridRow>();
					foreach (object child in (Binder.Eval(item, sub.Bind) as System.Collections.IEnumerable) ?? new object[0])
					{
						row.SubRows.Add(RowOf(child, sub.Columns));
					}
				}
			}
			return row;
		}
	}

	/// <summary>A grid: columns from the markup (Bind, PrimaryColumn attributes), data bound or paged.</summary>
	public class Grid : WebControl
	{
		private readonly List<GridColumnBase> columns = new List<GridColumnBase>();
		private readonly GridState state;

		public Grid()
		{
			state = new GridState(this);
		}

		public List<GridColumnBase> Columns
		{
			get { return columns; }
		}

		public GridState State
		{
			get { return state; }
		}

		public void AddData(IPager pager)
		{
			state.AddData(pager);
		}
	}
	#endregion

	#region Tree
	/// <summary>A tree whose nodes and context menus come from page commands.</summary>
	public class Tree : WebControl
	{
		public Tree()
		{
			Nodes = new List<TreeNodeWeb>();
			Menus = new Dictionary<string, MenuCommandCollection>();
			State = new TreeSelectionState();
		}

		internal List<TreeNodeWeb> Nodes { get; private set; }

		internal Dictionary<string, MenuCommandCollection> Menus { get; private set; }

		internal TreeSelectionState State { get; set; }

		internal void RemoveChildren(string nodeId)
		{
			foreach (TreeNodeWeb child in Nodes.Where(n => n.ParentId == nodeId).ToList())
			{
				RemoveChildren(child.Id);
				Nodes.Remove(child);
				Menus.Remove(child.Id);
			}
		}
	}

	public class TreeSelectionState
	{
		private readonly List<string> selectedNodeIds = new List<string>();

		public List<string> SelectedNodeIds
		{
			get { return selectedNodeIds; }
		}

		public string ActionNodeId { get; internal set; }
	}

	public class TreeNodeWeb
	{
		public TreeNodeWeb(string id, string text)
		{
			Id = id;
			Text = text;
		}

		internal string Id { get; private set; }

		internal string Text { get; private set; }

		internal string ParentId { get; set; }

		public string IconUrl { get; set; }

		public bool MightHaveChildren { get; set; }
	}

	public class MenuCommand
	{
		public MenuCommand(string text, string handler)
		{
			Text = text;
			Handler = handler;
		}

		internal string Text { get; private set; }

		internal string Handler { get; private set; }

		public int ViewAccessId { get; set; }
	}

	public class MenuCommandCollection : List<MenuCommand>
	{
	}
	#endregion

	#region Page commands
	public class CmdShowMessageBox : PageCommand
	{
		public enum MessageBoxType
		{
			OK,
			Ok,
			YesNo,
			MSG_CONFIRM,
			MSG_WARNING,
			Question,
			Information,
			Info,
			Warning,
		}

		public enum MessageBoxButton
		{
			OK,
			Close,
			YES,
			NO,
			Yes,
			No,
			BUTTON_NO_YES,
		}

		internal CmdShowMessageBox(string message, MessageBoxType type, string title, string[] buttons)
		{
			Message = message;
			Type = type;
			Title = title;
			Buttons = buttons;
		}

		internal string Message { get; private set; }

		internal MessageBoxType Type { get; private set; }

		internal string Title { get; private set; }

		internal string[] Buttons { get; private set; }

		internal Events.EventDelegate OnClose { get; set; }

		internal Window Window { get; set; }

		public override string ToString()
		{
			return string.Format("message box {0} [{1}] {2}: {3}", Type, string.Join("/", Buttons), Title, Message);
		}
	}

	public class CmdSetFocus : PageCommand
	{
		private readonly string controlId;

		public CmdSetFocus(string controlId)
		{
			this.controlId = controlId;
		}

		public override string ToString()
		{
			return "focus " + controlId;
		}
	}

	/// <summary>Sets a client attribute; enabled, checked, Required and TextValue also change the control.</summary>
	public class CmdSetControlAttribute : PageCommand
	{
		private readonly string controlId;
		private readonly string attribute;
		private readonly object value;

		public CmdSetControlAttribute(string controlId, string attribute, object value)
		{
			this.controlId = controlId;
			this.attribute = attribute;
			this.value = value;
		}

		internal override void Apply(Window window)
		{
			WebControl control = window.Find(controlId) as WebControl;
			if (control == null)
			{
				return;
			}
			if (attribute == "enabled")
			{
				control.Enabled = Convert.ToBoolean(value);
			}
			else if (attribute == "checked" || attribute == "TextValue")
			{
				window.SetValue(control, value);
			}
			else if (attribute == "ShowPopupWhenDisabled" && control is EditBox)
			{
				((EditBox)control).ShowPopupWhenDisabled = Convert.ToBoolean(value);
			}
			else
			{
				control.Attributes[attribute] = Convert.ToString(value, CultureInfo.InvariantCulture);
			}
		}

		public override string ToString()
		{
			return string.Format("attribute {0} {1}={2}", controlId, attribute, value);
		}
	}

	public class CmdChartUpdate : PageCommand
	{
		private readonly string chartId;
		private readonly Charts.Chart chart;

		public CmdChartUpdate(string chartId, Charts.Chart chart)
		{
			this.chartId = chartId;
			this.chart = chart;
		}

		internal override void Apply(Window window)
		{
			window.Charts[chartId] = chart;
		}

		public override string ToString()
		{
			return "chart " + chartId + " updated";
		}
	}

	public class CmdSetValidationMsg : PageCommand
	{
		private readonly string controlId;
		private readonly string message;

		public CmdSetValidationMsg(string controlId, string message)
		{
			this.controlId = controlId;
			this.message = message;
		}

		public override string ToString()
		{
			return string.Format("validation {0}: {1}", controlId, message);
		}
	}

	/// <summary>Disables a toolbar button; the views hold their toolbar buttons as controls.</summary>
	public class CmdSetInternalButtonDisabled : PageCommand
	{
		private readonly string buttonId;
		private readonly bool disabled;

		public CmdSetInternalButtonDisabled(string buttonId, bool disabled)
		{
			this.buttonId = buttonId;
			this.disabled = disabled;
		}

		internal override void Apply(Window window)
		{
			WebControl button = window.Find(buttonId) as WebControl;
			if (button != null)
			{
				button.Enabled = !disabled;
			}
		}

		public override string ToString()
		{
			return string.Format("button {0} {1}", buttonId, disabled ? "disabled" : "enabled");
		}
	}

	/// <summary>Shows or hides a control of the view, when it is there.</summary>
	public abstract class ControlVisibilityCommand : PageCommand
	{
		private readonly string kind;
		private readonly string controlId;
		private readonly bool visible;

		protected ControlVisibilityCommand(string kind, string controlId, bool visible)
		{
			this.kind = kind;
			this.controlId = controlId;
			this.visible = visible;
		}

		internal override void Apply(Window window)
		{
			System.Web.UI.Control control = window.Find(controlId);
			if (control != null)
			{
				control.Visible = visible;
			}
		}

		public override string ToString()
		{
			return string.Format("{0} {1} {2}", kind, controlId, visible ? "shown" : "hidden");
		}
	}

	public class CmdSetInternalButtonVisible : ControlVisibilityCommand
	{
		public CmdSetInternalButtonVisible(string buttonId, bool visible)
			: base("button", buttonId, visible)
		{
		}
	}

	public class CmdAddTreeContextMenuCommands : PageCommand
	{
		private readonly string treeId;
		private readonly string nodeId;
		private readonly MenuCommandCollection commands;

		public CmdAddTreeContextMenuCommands(string treeId, string nodeId, bool flag, MenuCommandCollection commands)
		{
			this.treeId = treeId;
			this.nodeId = nodeId;
			this.commands = commands;
		}

		internal override void Apply(Window window)
		{
			((Tree)window.Find(treeId)).Menus[nodeId] = commands;
		}

		public override string ToString()
		{
			return string.Format("menu {0}/{1}: {2}", treeId, nodeId, string.Join(", ", commands.Select(c => c.Text)));
		}
	}

	public class CmdResetNode : PageCommand
	{
		private readonly string treeId;
		private readonly string nodeId;

		public CmdResetNode(string treeId, string nodeId)
		{
			this.treeId = treeId;
			this.nodeId = nodeId;
		}

		internal override void Apply(Window window)
		{
			((Tree)window.Find(treeId)).RemoveChildren(nodeId);
		}

		public override string ToString()
		{
			return string.Format("reset {0}/{1}", treeId, nodeId);
		}
	}

	public class CmdAddTreeNode : PageCommand
	{
		private readonly string treeId;
		private readonly string parentNodeId;
		private readonly TreeNodeWeb node;

		public CmdAddTreeNode(string treeId, string parentNodeId, TreeNodeWeb node, bool flag)
		{
			this.treeId = treeId;
			this.parentNodeId = parentNodeId;
			this.node = node;
		}

		internal override void Apply(Window window)
		{
			Tree tree = (Tree)window.Find(treeId);
			tree.RemoveChildren(node.Id);
			tree.Nodes.RemoveAll(n => n.Id == node.Id);
			node.ParentId = parentNodeId;
			tree.Nodes.Add(node);
		}

		public override string ToString()
		{
			return string.Format("node {0}/{1}/{2}", treeId, parentNodeId, node.Id);
		}
	}

	public class CmdSetTextTemplateVisibility : ControlVisibilityCommand
	{
		public CmdSetTextTemplateVisibility(string controlId, bool visible)
			: base("text template", controlId, visible)
		{
		}
	}

	/// <summary>A window the applet opens (page, window, modal popup, task control).</summary>
	internal class CmdOpenWindow : PageCommand
	{
		private readonly string text;

		internal CmdOpenWindow(string text)
		{
			this.text = text;
		}

		public override string ToString()
		{
			return text;
		}
	}
	#endregion
}

namespace Welririx.UI.Web.Controls.Charts
{
	public class ChartVisualSettings
	{
		internal readonly Dictionary<int, Color> Colors = new Dictionary<int, Color>();

		public void SetItemColor(int index, Color color)
		{
			Colors[index] = color;
		}

		public void SetItemHighlightColor(int index, Color color)
		{
		}
	}

	public class Chart
	{
		public static readonly Color StandardColor1 = Color.SteelBlue;
		public static readonly Color StandardColor2 = Color.Silver;
		public static readonly Color StandardColor7 = Color.SeaGreen;
		public static readonly Color StandardHighlightColor1 = Color.LightSteelBlue;
		public static readonly Color StandardHighlightColor2 = Color.Gainsboro;
		public static readonly Color StandardHighlightColor7 = Color.MediumSeaGreen;

		private readonly ChartVisualSettings visualSettings = new ChartVisualSettings();

		public ChartVisualSettings VisualSettings
		{
			get { return visualSettings; }
		}

		public string Title { get; set; }

		public string XLabel { get; set; }

		public string YLabel { get; set; }
	}

	public class BarChart : Chart
	{
		public class BarChartItem
		{
			private readonly List<double> values = new List<double>();

			public string Label { get; set; }

			public List<double> Values
			{
				get { return values; }
			}
		}

		private readonly List<BarChartItem> items = new List<BarChartItem>();

		public List<BarChartItem> Items
		{
			get { return items; }
		}

		internal List<string> XLabels { get; private set; }

		public void SetMonthXLabels(int firstMonth, int step, int lastMonth, CultureInfo culture)
		{
			XLabels = new List<string>();
			for (int month = firstMonth; month <= lastMonth; month += step)
			{
				XLabels.Add(culture.DateTimeFormat.GetAbbreviatedMonthName(month));
			}
		}
	}
}
