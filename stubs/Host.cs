// Stand-in for the vendor framework's applet container (the host API): it opens applets by moniker,
// loads their views from the ASP.NET markup, posts control values, raises handlers, answers message
// boxes, drives grids and trees, and reports what the current view shows. The console host in
// example/ and the tests drive the applets through it. Not the vendor's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using Welririx.Core;
using Welririx.Core.BatchProcessing;
using Welririx.Core.Business;
using Welririx.Core.Data.Paging;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Controls.Charts;
using Welririx.UI.Web.Events;
using Page = Welririx.UI.Web.Controls.Page;

namespace Welririx.UI.Web
{
	/// <summary>
	/// The framework's container: one user's session of applets and windows. After each call it loads
	/// the grids asked to (Refresh, AddData) and the bound grids whose collection was replaced.
	/// </summary>
	public class AppletHost
	{
		private readonly Dictionary<string, Dictionary<string, object>> state = new Dictionary<string, Dictionary<string, object>>();
		private readonly List<Window> windows = new List<Window>();
		private readonly List<CmdShowMessageBox> boxes = new List<CmdShowMessageBox>();
		private readonly List<PageCommand> commands = new List<PageCommand>();

		public AppletHost()
		{
			User = new UserContext();
		}

		internal UserContext User { get; private set; }

		internal Window Current
		{
			get { return windows.LastOrDefault(); }
		}

		/// <summary>The page commands of the last call.</summary>
		public IList<string> Commands
		{
			get { return commands.Select(c => c.ToString()).ToList(); }
		}

		/// <summary>The message boxes waiting for an answer, newest last.</summary>
		public IList<string> MessageBoxes
		{
			get { return boxes.Select(b => b.ToString()).ToList(); }
		}

		/// <summary>The class name of the applet whose window is current, or null.</summary>
		public string CurrentApplet
		{
			get { return Current == null ? null : Current.Applet.GetType().Name; }
		}

		internal Dictionary<string, object> State(VisualApplet applet)
		{
			string key = applet.GetType().Name;
			if (!state.ContainsKey(key))
			{
				state[key] = new Dictionary<string, object>();
			}
			return state[key];
		}

		#region Host API
		/// <summary>Opens an applet by moniker: a task applet through InitViewEx(key, id, config).</summary>
		public Result Open(string moniker, params object[] args)
		{
			return Call(() => OpenApplet(null, moniker, null, args), false);
		}

		/// <summary>Posts a value typed by the user into a control of the current view.</summary>
		public Result Set(string controlId, string value)
		{
			return Call(() =>
			{
				WebControl control = Current.Find(controlId) as WebControl;
				if (control == null)
				{
					return Error("Control " + controlId + " is not on the view.");
				}
				if (!Window.IsUsable(control, null))
				{
					return Error("Control " + controlId + " is disabled or hidden.");
				}
				Current.SetValue(control, value);
				return Result.Success;
			});
		}

		/// <summary>Raises a public handler of the current applet, as the control sourceId does.</summary>
		public Result Click(string handler, string sourceId, params object[] args)
		{
			return Call(() =>
			{
				VisualApplet applet = Current.Applet;
				MethodInfo method = applet.GetType().GetMethod(handler, BindingFlags.Public | BindingFlags.Instance);
				if (method == null)
				{
					return Error("No handler " + handler + " on " + applet.GetType().Name + ".");
				}
				string refusal = Current.Refusal(handler, sourceId);
				if (refusal != null)
				{
					return Error(refusal);
				}
				applet.Context.SourceID = sourceId ?? string.Empty;
				ParameterInfo[] parameters = method.GetParameters();
				object[] values = parameters.Length == 1 && parameters[0].ParameterType == typeof(object[]) ? new object[] { args } : args;
				return method.Invoke(applet, parameters.Length == 0 ? null : values) as Result ?? Result.Success;
			});
		}

		/// <summary>Answers the newest open message box (the one on top) with one of its buttons.</summary>
		public Result Answer(string button)
		{
			return Call(() =>
			{
				CmdShowMessageBox box = boxes.LastOrDefault();
				string label = box == null ? null : box.Buttons.FirstOrDefault(b => b.Equals(button, StringComparison.OrdinalIgnoreCase));
				if (label == null)
				{
					return Error(box == null ? "No message box is open." : "The message box has no button " + button + ".");
				}
				boxes.Remove(box);
				return box.OnClose == null ? Result.Success : box.OnClose(label);
			});
		}

		/// <summary>Selects grid rows by their primary key, or a tree node by its id.</summary>
		public Result Select(string controlId, params string[] keys)
		{
			return Call(() =>
			{
				Control control = Current.Find(controlId);
				Tree tree = control as Tree;
				Grid grid = control as Grid;
				if (tree != null && (tree.Menus.ContainsKey(keys[0]) || tree.Nodes.Any(n => n.Id == keys[0])))
				{
					tree.State = new TreeSelectionState { ActionNodeId = keys[0] };
					tree.State.SelectedNodeIds.Add(keys[0]);
					return Result.Success;
				}
				if (grid == null || keys.Any(k => !grid.State.Rows.Any(r => grid.State.KeyOf(r) == k)))
				{
					return Error("No such row or node in " + controlId + ": " + string.Join(" ", keys));
				}
				grid.State.SelectedRows.Clear();
				grid.State.SelectedRows.AddRange(grid.State.Rows.Where(r => keys.Contains(grid.State.KeyOf(r))));
				return Result.Success;
			});
		}

		/// <summary>Sorts a paged grid by one of its sortable columns.</summary>
		public Result Sort(string gridId, string columnId, bool descending)
		{
			return Call(() =>
			{
				Grid grid = Current.Find(gridId) as Grid;
				FreeFormPager pager = grid == null ? null : grid.State.DataSource as FreeFormPager;
				if (pager == null || !grid.State.Columns.Any(c => c.ID == columnId && c.AllowSort))
				{
					return Error("Grid " + gridId + " cannot be sorted by " + columnId + ".");
				}
				pager.CurrentSort = new[] { new SortField(columnId, descending ? OrderByDirection.Descending : OrderByDirection.Ascending) };
				return grid.State.Refresh(true);
			});
		}

		/// <summary>The Save button of an information viewer, refused while the view's btnSave is disabled or hidden.</summary>
		public Result Save()
		{
			return Call(() => Window.IsUsable(Current.Find("btnSave") as WebControl, null) ? Viewer().DefaultSaveRule() : Error("The Save button is disabled or hidden."));
		}

		/// <summary>The Next button of an information viewer, with the key to show.</summary>
		public Result Next(object key)
		{
			return Call(() => Viewer().InfoNextButtonClicked(key, false));
		}

		/// <summary>The Previous button of an information viewer, with the key to show.</summary>
		public Result Previous(object key)
		{
			return Call(() => Viewer().InfoPreviousButtonClicked(key, false));
		}

		/// <summary>The scheduler's validation of a task applet.</summary>
		public Result Validate()
		{
			return Call(() => Task().OnValidate());
		}

		/// <summary>The scheduler reads the task's condition; config is then its TaskConfig text.</summary>
		public Result Condition(out string config)
		{
			object condition = null;
			Result result = Call(() => Task().GetCondition(Current.ScheduleKey, out condition));
			config = result.IsSuccess ? Task().TaskConfig : null;
			return result;
		}

		/// <summary>Closes the current window as the user does (no values for the opener).</summary>
		public Result Close()
		{
			return Call(() => CloseWindow(Current, new object[0]));
		}

		/// <summary>The value of a control of the current view (typed as the applets get it).</summary>
		public object Value(string controlId)
		{
			return Current.GetValue(Current.Find(controlId));
		}

		/// <summary>The rows of a grid of the current view: cell values by column id.</summary>
		public IList<IDictionary<string, object>> Rows(string gridId)
		{
			return ((Grid)Current.Find(gridId)).State.Rows.Select(r => (IDictionary<string, object>)r.Cells.ToDictionary(c => c.Key, c => c.Value.Value, StringComparer.OrdinalIgnoreCase)).ToList();
		}

		/// <summary>The colours of a grid cell ("background #..., text #..."), or null.</summary>
		public string Colour(string gridId, string rowKey, string columnId)
		{
			string colour;
			return ((Grid)Current.Find(gridId)).State.Colours.TryGetValue(rowKey + "/" + columnId, out colour) ? colour : null;
		}

		/// <summary>What the current view shows, as text.</summary>
		public string Show()
		{
			return Current == null ? "no window is open" + Environment.NewLine : Current.Describe() + string.Concat(boxes.Select(b => "  waiting: " + b + Environment.NewLine));
		}
		#endregion

		private Result Call(Func<Result> action, bool needsWindow = true)
		{
			commands.Clear();
			Result result;
			try
			{
				result = needsWindow && Current == null ? Error("No window is open.") : action();
			}
			catch (Exception e)
			{
				result = Failure(e);
			}
			foreach (Window window in windows.ToList())
			{
				foreach (Grid grid in window.All().OfType<Grid>().Where(g => g.State.NeedsLoad || g.Attributes["Bind"] != null && !ReferenceEquals(window.Bound(g), g.State.DataSource)))
				{
					try
					{
						grid.State.Load(window.Bound(grid));
					}
					catch (Exception e)
					{
						result += Failure(e);
					}
				}
				window.Findable.Clear();
			}
			return result;
		}

		private static Result Failure(Exception e)
		{
			while (e is TargetInvocationException && e.InnerException != null)
			{
				e = e.InnerException;
			}
			ResultException resultException = e as ResultException;
			return resultException != null ? resultException.Result : new Result(-1L, ResultSeverity.Error, e);
		}

		private static Result Error(string message)
		{
			return new Result(-1L, ResultSeverity.Error, message);
		}

		private InfoViewerApplet Viewer()
		{
			return (InfoViewerApplet)Current.Applet;
		}

		private ICalendarBasedTaskApplet Task()
		{
			return (ICalendarBasedTaskApplet)Current.Applet;
		}

		internal Result AddCommand(Window window, PageCommand command)
		{
			commands.Add(command);
			command.Apply(window);
			return Result.Success;
		}

		#region Lifecycle
		/// <summary>
		/// Creates the applet named by the moniker, runs SetDefaultValues and the InitView overload that
		/// fits the arguments (InitViewEx for a task applet), then loads the view it asked for and runs
		/// InitialLoad. An applet that opens no view is dropped.
		/// </summary>
		internal Result OpenApplet(Window opener, string moniker, EventDelegate onClose, object[] args)
		{
			Type type = ServerApplication.FindType(moniker);
			if (type == null || !typeof(VisualApplet).IsAssignableFrom(type))
			{
				return Error("No applet " + moniker + ".");
			}
			args = args ?? new object[0];
			Window window = new Window(this, (VisualApplet)Activator.CreateInstance(type)) { Opener = opener, OnClose = onClose };
			windows.Add(window);
			Result result = window.Applet.DefaultValues();
			if (result.IsSuccess)
			{
				ICalendarBasedTaskApplet task = window.Applet as ICalendarBasedTaskApplet;
				if (task != null)
				{
					window.ScheduleKey = Converter.CastToInt(args.FirstOrDefault());
					result += task.InitViewEx(args.FirstOrDefault(), moniker, args.Length > 1 ? Converter.CastToString(args[1]) : string.Empty);
				}
				else
				{
					result += InitView(window.Applet, args);
				}
			}
			if (window.Url == null || !result.IsSuccess)
			{
				windows.Remove(window);
				return result;
			}
			Control view = LoadView(window.Url);
			Page viewPage = view as Page ?? new Page();
			if (viewPage != view)
			{
				viewPage.Controls.Add(view);
			}
			window.Page = viewPage;
			commands.Add(new CmdOpenWindow(string.Format("open {0} {1} {2}x{3} {4}", window.Kind, window.Url, window.Width, window.Height, window.Title)));
			window.Loaded(window.Page);
			return result + window.Applet.Load(null);
		}

		private static Result InitView(VisualApplet applet, object[] args)
		{
			MethodInfo best = null;
			int bestScore = -1;
			foreach (MethodInfo method in applet.GetType().GetMethods().Where(m => m.Name == "InitView"))
			{
				ParameterInfo[] parameters = method.GetParameters();
				if (parameters.Length != args.Length || parameters.Where((p, i) => args[i] == null ? p.ParameterType.IsValueType : !p.ParameterType.IsInstanceOfType(args[i])).Any())
				{
					continue;
				}
				int score = parameters.Where((p, i) => args[i] == null ? p.ParameterType != typeof(object) : p.ParameterType == args[i].GetType()).Count();
				if (score > bestScore)
				{
					best = method;
					bestScore = score;
				}
			}
			if (best == null)
			{
				return Error(applet.GetType().Name + " has no InitView for these arguments.");
			}
			return (Result)best.Invoke(applet, args);
		}

		/// <summary>Loads a user control into a container of the view, then runs InitialLoad(container).</summary>
		internal Result Swap(Window window, string containerId, string url)
		{
			UserControlContainer container = window.Find(containerId) as UserControlContainer;
			if (container == null)
			{
				return Error("No container " + containerId + ".");
			}
			Control view = LoadView(url);
			container.Controls.Clear();
			container.Controls.Add(view);
			window.Loaded(view);
			return window.Applet.Load(containerId);
		}

		/// <summary>Closes a window (and those it opened): CleanUpStateSettings, then the opener's callback.</summary>
		internal Result CloseWindow(Window window, object[] values)
		{
			foreach (Window child in windows.Where(w => w.Opener == window).ToList())
			{
				CloseWindow(child, new object[0]);
			}
			window.Applet.CleanUp();
			windows.Remove(window);
			boxes.RemoveAll(b => b.Window == window);
			commands.Add(new CmdOpenWindow("close " + window.Url + (values != null && values.Length > 0 ? " with " + string.Join(", ", values) : string.Empty)));
			return window.OnClose == null ? Result.Success : window.OnClose(values ?? new object[0]);
		}

		internal Result ShowMessage(Window window, string message, CmdShowMessageBox.MessageBoxType type, string title, EventDelegate onClose, CmdShowMessageBox.MessageBoxButton[] buttons)
		{
			List<string> labels = new List<string>();
			foreach (CmdShowMessageBox.MessageBoxButton button in buttons ?? new CmdShowMessageBox.MessageBoxButton[0])
			{
				labels.AddRange(button == CmdShowMessageBox.MessageBoxButton.BUTTON_NO_YES ? new[] { "No", "Yes" }
					: button == CmdShowMessageBox.MessageBoxButton.OK ? new[] { "Ok" }
					: button == CmdShowMessageBox.MessageBoxButton.YES || button == CmdShowMessageBox.MessageBoxButton.Yes ? new[] { "Yes" }
					: button == CmdShowMessageBox.MessageBoxButton.NO || button == CmdShowMessageBox.MessageBoxButton.No ? new[] { "No" }
					: new[] { button.ToString() });
			}
			if (labels.Count == 0)
			{
				labels.AddRange(type == CmdShowMessageBox.MessageBoxType.YesNo || type == CmdShowMessageBox.MessageBoxType.MSG_CONFIRM ? new[] { "Yes", "No" } : new[] { "Ok" });
			}
			CmdShowMessageBox box = new CmdShowMessageBox(message, type, title, labels.ToArray()) { OnClose = onClose, Window = window };
			boxes.Add(box);
			return AddCommand(window, box);
		}
		#endregion

		#region Views
		/// <summary>
		/// Reads an ASP.NET view (.aspx/.ascx) beside the program: the code-behind named by Inherits (the
		/// framework Page where there is none) gets the wx: controls of the markup, with their attributes
		/// set as properties (Attributes where no property fits), and its fields of the same ids.
		/// </summary>
		internal static Control LoadView(string url)
		{
			string text = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileName(url)));
			Match inherits = Regex.Match(text, @"<%@\s*(?:Page|Control)\b[^%]*?Inherits\s*=\s*""([^""]+)""");
			Type type = inherits.Success ? ServerApplication.FindType(inherits.Groups[1].Value) : null;
			Control root = type != null ? (Control)Activator.CreateInstance(type) : Regex.IsMatch(text, @"<%@\s*Control\b") ? new UserControl() : (Control)new Page();
			string body = Regex.Replace(text, "<%.*?%>", string.Empty, RegexOptions.Singleline);
			Build(root, XElement.Parse("<view xmlns:wx=\"wx\" xmlns:asp=\"asp\">" + body + "</view>"));
			for (Type t = root.GetType(); t != null && t.Assembly != typeof(Control).Assembly; t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					Control control = Window.All(root).FirstOrDefault(c => c.ID == field.Name);
					if (control != null && field.FieldType.IsInstanceOfType(control))
					{
						field.SetValue(root, control);
					}
				}
			}
			MethodInfo init = typeof(Control).GetMethod("OnInit", BindingFlags.Instance | BindingFlags.NonPublic);
			MethodInfo load = typeof(Control).GetMethod("OnLoad", BindingFlags.Instance | BindingFlags.NonPublic);
			init.Invoke(root, new object[] { EventArgs.Empty });
			load.Invoke(root, new object[] { EventArgs.Empty });
			return root;
		}

		private static void Build(Control parent, XElement element)
		{
			foreach (XElement child in element.Elements())
			{
				if (child.Name.NamespaceName != "wx")
				{
					Build(parent, child);
				}
				else if (child.Name.LocalName == "GridColumn")
				{
					GridColumn column = new GridColumn((string)child.Attribute("ID"), (string)child.Attribute("Caption"), (string)child.Attribute("Bind"));
					SetProperties(column, child.Attributes().Where(a => a.Name != "ID" && a.Name != "Caption" && a.Name != "Bind"));
					((Grid)parent).Columns.Add(column);
				}
				else
				{
					Control control = (Control)Activator.CreateInstance(typeof(Page).Assembly.GetType("Welririx.UI.Web.Controls." + child.Name.LocalName, true));
					SetProperties(control, child.Attributes());
					parent.Controls.Add(control);
					Build(control, child);
					if (control is UserControlContainer && child.Attribute("Src") != null)
					{
						control.Controls.Add(LoadView(child.Attribute("Src").Value));
					}
				}
			}
		}

		private static void SetProperties(object target, IEnumerable<XAttribute> attributes)
		{
			foreach (XAttribute attribute in attributes.Where(a => a.Name != "runat"))
			{
				PropertyInfo property = target.GetType().GetProperty(attribute.Name.LocalName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
				if (property != null && property.CanWrite)
				{
					property.SetValue(target, Binder.Parse(attribute.Value, property.PropertyType), null);
				}
				else
				{
					((WebControl)target).Attributes[attribute.Name.LocalName] = attribute.Value;
				}
			}
		}
		#endregion
	}

	/// <summary>A window of the session: its applet, its view and the opener to call back on close.</summary>
	internal class Window
	{
		internal Window(AppletHost host, VisualApplet applet)
		{
			Host = host;
			Applet = applet;
			applet.Window = this;
			Findable = new HashSet<Control>();
			Charts = new Dictionary<string, Chart>();
		}

		internal AppletHost Host { get; private set; }

		internal VisualApplet Applet { get; private set; }

		internal Window Opener { get; set; }

		internal EventDelegate OnClose { get; set; }

		internal string Kind { get; private set; }

		internal string Url { get; private set; }

		internal int Width { get; private set; }

		internal int Height { get; private set; }

		internal string Title { get; set; }

		internal int ScheduleKey { get; set; }

		private Page page;

		internal Page Page
		{
			get { return page ?? (Page = new Page()); }
			set
			{
				page = value;
				page.Window = this;
			}
		}

		/// <summary>Controls that FindControl reaches: those loaded in the current host call.</summary>
		internal HashSet<Control> Findable { get; private set; }

		internal Dictionary<string, Chart> Charts { get; private set; }

		internal Result Request(string kind, string url, int width, int height, string title)
		{
			Kind = kind;
			Url = url;
			Width = width;
			Height = height;
			Title = title;
			return Result.Success;
		}

		internal void Loaded(Control view)
		{
			foreach (Control control in All(view))
			{
				Findable.Add(control);
				Grid grid = control as Grid;
				if (grid != null && grid.Attributes["Bind"] != null)
				{
					grid.State.NeedsLoad = true;
				}
			}
		}

		internal static IEnumerable<Control> All(Control root)
		{
			foreach (Control child in root.Controls)
			{
				yield return child;
				foreach (Control descendant in All(child))
				{
					yield return descendant;
				}
			}
		}

		internal IEnumerable<Control> All()
		{
			return All(Page);
		}

		internal IEnumerable<WebControl> ValueControls()
		{
			return All().OfType<WebControl>().Where(IsValueControl);
		}

		private static bool IsValueControl(Control control)
		{
			return control is TextBox || control is System.Web.UI.WebControls.CheckBox || control is ListControl;
		}

		/// <summary>Hidden by Visible (with its parents) or by the display style; display:block shows what Visible hid.</summary>
		private static bool IsHidden(WebControl control)
		{
			return !(control.Visible || control.Style["display"] == "block") || control.Style["display"] == "none";
		}

		/// <summary>
		/// Whether a user can post to the control, or raise the handler from it: it and its containers are
		/// shown and enabled, but a disabled box still raises its OnClick (its text is a link) and, when its
		/// ShowPopupWhenDisabled is set, its OnPopup.
		/// </summary>
		internal static bool IsUsable(WebControl control, string handler)
		{
			EditBox box = control as EditBox;
			bool raisedWhenDisabled = box != null && handler != null && (box.Attributes["OnClick"] == handler || box.ShowPopupWhenDisabled && box.Attributes["OnPopup"] == handler);
			for (Control c = control; c != null; c = c.Parent)
			{
				WebControl web = c as WebControl;
				if (web != null && (IsHidden(web) || !raisedWhenDisabled && !web.Enabled))
				{
					return false;
				}
			}
			return control != null;
		}

		/// <summary>
		/// Why the user cannot raise the handler, or null: the source control is disabled or hidden, every
		/// control of the view that raises it is, or no menu item of the selected tree node (the root when
		/// none is) that the user has the access of raises it. Handlers that no control raises pass.
		/// </summary>
		internal string Refusal(string handler, string sourceId)
		{
			WebControl source = sourceId == null ? null : Find(sourceId) as WebControl;
			if (source != null && !IsUsable(source, handler))
			{
				return "Control " + sourceId + " is disabled or hidden.";
			}
			List<WebControl> raisers = All().OfType<WebControl>().Where(c => Handlers(c).Contains(handler)).ToList();
			if (raisers.Count > 0 && !raisers.Any(c => IsUsable(c, handler)))
			{
				return "Every control that raises " + handler + " is disabled or hidden.";
			}
			Tree tree = All().OfType<Tree>().FirstOrDefault(t => t.Menus.Values.Any(m => m.Any(i => i.Handler == handler)));
			if (tree != null && !MenuItems(tree, tree.State.ActionNodeId ?? "Root").Any(i => i.Handler == handler))
			{
				return "No menu item of the selected node that the user has the access of raises " + handler + ".";
			}
			return null;
		}

		/// <summary>The handlers a control raises: the values of its On... attributes.</summary>
		private static IEnumerable<string> Handlers(WebControl control)
		{
			return control.Attributes.Keys.Cast<string>().Where(k => k.StartsWith("On")).Select(k => control.Attributes[k]);
		}

		/// <summary>The items of a tree node's menu that the user has the access of.</summary>
		private IEnumerable<MenuCommand> MenuItems(Tree tree, string nodeId)
		{
			MenuCommandCollection menu;
			return tree.Menus.TryGetValue(nodeId, out menu) ? menu.Where(m => Host.User.HasAccess(m.ViewAccessId)) : Enumerable.Empty<MenuCommand>();
		}

		internal Control Find(string id)
		{
			return All().FirstOrDefault(c => c.ID == id);
		}

		internal Control FindContaining(string idPart)
		{
			return Find(idPart) ?? ValueControls().FirstOrDefault(c => c.ID != null && c.ID.Contains(idPart));
		}

		internal Control FindLoaded(string id)
		{
			Control control = Find(id);
			return control != null && Findable.Contains(control) ? control : null;
		}

		private static EditBox.TextFormats FormatOf(WebControl control)
		{
			string format = control.Attributes["Format"];
			return format == null ? EditBox.TextFormats.Text : (EditBox.TextFormats)Enum.Parse(typeof(EditBox.TextFormats), format);
		}

		/// <summary>The component and property path a control is bound to (Bind="componentId.Path").</summary>
		private bool BindingOf(WebControl control, out object component, out string path)
		{
			string bind = control.Attributes["Bind"];
			component = null;
			path = null;
			if (bind == null)
			{
				return false;
			}
			int dot = bind.IndexOf('.');
			component = Applet.Components.GetByID(dot < 0 ? bind : bind.Substring(0, dot));
			path = dot < 0 ? null : bind.Substring(dot + 1);
			return true;
		}

		internal object Bound(WebControl control)
		{
			object component;
			string path;
			return BindingOf(control, out component, out path) ? Binder.Eval(component, path) : null;
		}

		/// <summary>The value of a control, typed as the applets get it; null for no control.</summary>
		internal object GetValue(Control control)
		{
			object component;
			string path;
			WebControl web = control as WebControl;
			if (web == null)
			{
				return null;
			}
			if (control is Tree)
			{
				return ((Tree)control).State;
			}
			if (control is Grid)
			{
				return ((Grid)control).State;
			}
			if (control is ListControl)
			{
				return ((ListControl)control).SelectedValue;
			}
			if (BindingOf(web, out component, out path))
			{
				return Binder.Eval(component, path);
			}
			if (control is System.Web.UI.WebControls.CheckBox)
			{
				return ((System.Web.UI.WebControls.CheckBox)control).Checked;
			}
			TextBox box = control as TextBox;
			return box == null ? null : Binder.Parse(box.Text, TypeOf(FormatOf(web)));
		}

		private static Type TypeOf(EditBox.TextFormats format)
		{
			return format == EditBox.TextFormats.Date ? typeof(DateTime) : format == EditBox.TextFormats.Currency ? typeof(decimal)
				: format == EditBox.TextFormats.Integer ? typeof(int) : typeof(string);
		}

		/// <summary>Sets a control's value (posted text or a typed value); a bound control writes its property.</summary>
		internal void SetValue(Control control, object value)
		{
			object component;
			string path;
			WebControl web = (WebControl)control;
			if (control is Tree)
			{
				TreeSelectionState state = ((Tree)control).State;
				state.SelectedNodeIds.Clear();
				state.SelectedNodeIds.AddRange(((TreeSelectionState)value).SelectedNodeIds);
				return;
			}
			if (control is ListControl)
			{
				((ListControl)control).SelectedValue = Converter.CastToString(value);
				return;
			}
			System.Web.UI.WebControls.CheckBox check = control as System.Web.UI.WebControls.CheckBox;
			TextBox box = control as TextBox;
			bool bound = BindingOf(web, out component, out path);
			if (check != null)
			{
				bool isChecked = value is bool ? (bool)value : Converter.CastToString(value).Length > 0 && bool.Parse(Converter.CastToString(value));
				if (bound)
				{
					Binder.Set(component, path, isChecked);
				}
				check.Checked = isChecked;
				System.Web.UI.WebControls.RadioButton radio = control as System.Web.UI.WebControls.RadioButton;
				if (radio != null && isChecked)
				{
					foreach (System.Web.UI.WebControls.RadioButton other in All().OfType<System.Web.UI.WebControls.RadioButton>().Where(r => r != radio && r.GroupName == radio.GroupName && r.Checked))
					{
						SetValue(other, false);
					}
				}
			}
			else if (box != null)
			{
				Type type = bound ? Binder.TypeOf(component, path) ?? typeof(string) : TypeOf(FormatOf(web));
				object typed = value is string ? Binder.Parse((string)value, type) : value;
				if (bound)
				{
					Binder.Set(component, path, typed);
				}
				box.Text = Binder.Format(typed);
			}
		}

		/// <summary>Refuses empty Required controls with a validation message each.</summary>
		internal bool Validate()
		{
			bool valid = true;
			foreach (WebControl control in ValueControls().Where(c => string.Equals(c.Attributes["Required"], "true", StringComparison.OrdinalIgnoreCase)))
			{
				if (Binder.IsEmpty(GetValue(control)))
				{
					valid = false;
					Host.AddCommand(this, new CmdSetValidationMsg(control.ID, "Required"));
				}
			}
			return valid;
		}

		internal string Describe()
		{
			StringBuilder text = new StringBuilder();
			text.AppendFormat("{0} {1} ({2}){3}", Kind, Url, Applet.GetType().Name, Environment.NewLine);
			foreach (WebControl control in All().OfType<WebControl>().Where(c => c.ID != null && !(c is GroupArea) && !(c is UserControlContainer)))
			{
				string events = string.Join(", ", Handlers(control));
				string flags = (control.Enabled ? string.Empty : " disabled") + (IsHidden(control) ? " hidden" : string.Empty)
					+ (string.Equals(control.Attributes["Required"], "true", StringComparison.OrdinalIgnoreCase) ? " required" : string.Empty)
					+ (events.Length > 0 ? " -> " + events : string.Empty);
				if (control is Grid)
				{
					DescribeGrid(text, (Grid)control, flags);
				}
				else if (control is Tree)
				{
					DescribeTree(text, (Tree)control, string.Empty, "Root", "  ");
				}
				else if (IsValueControl(control))
				{
					string label = control is System.Web.UI.WebControls.CheckBox ? ((System.Web.UI.WebControls.CheckBox)control).Text : null;
					text.AppendFormat("  {0} = {1}{2}{3}{4}", control.ID, Binder.Format(GetValue(control)), string.IsNullOrEmpty(label) ? string.Empty : " \"" + label + "\"", flags, Environment.NewLine);
				}
				else
				{
					text.AppendFormat("  {0} [{1}]{2}{3}", control.ID, control.GetType().Name, flags, Environment.NewLine);
				}
			}
			foreach (KeyValuePair<string, Chart> chart in Charts)
			{
				BarChart bars = chart.Value as BarChart;
				text.AppendFormat("  chart {0}: {1}{2}", chart.Key, chart.Value.Title, Environment.NewLine);
				foreach (BarChart.BarChartItem item in bars == null ? new List<BarChart.BarChartItem>() : bars.Items)
				{
					text.AppendFormat("    {0}: {1}{2}", item.Label, string.Join(" ", item.Values.Select(v => Binder.Format(v))), Environment.NewLine);
				}
			}
			return text.ToString();
		}

		private void DescribeGrid(StringBuilder text, Grid grid, string flags)
		{
			List<GridColumn> columns = grid.State.Columns.Where(c => !c.HideAlways).ToList();
			text.AppendFormat("  {0}{1}: {2}{3}", grid.ID, flags, string.Join(" | ", columns.Select(c => c.ID)), Environment.NewLine);
			foreach (GridState.GridRow row in grid.State.Rows)
			{
				string key = grid.State.KeyOf(row);
				string colours = string.Concat(grid.State.Colours.Where(c => c.Key.StartsWith(key + "/")).Select(c => " (" + c.Key.Substring(key.Length + 1) + ": " + c.Value + ")"));
				text.AppendFormat("    {0}{1}{2}{3}", grid.State.SelectedRows.Contains(row) ? "* " : string.Empty,
					string.Join(" | ", columns.Select(c => row.Cells[c.ID] == null ? string.Empty : Binder.Format(row.Cells[c.ID].Value))), colours, Environment.NewLine);
				foreach (GridState.GridRow sub in row.SubRows ?? new List<GridState.GridRow>())
				{
					text.AppendFormat("      - {0}{1}", string.Join(" | ", sub.Cells.Values.Select(c => Binder.Format(c.Value))), Environment.NewLine);
				}
			}
		}

		private void DescribeTree(StringBuilder text, Tree tree, string parent, string nodeId, string indent)
		{
			string items = tree.Menus.ContainsKey(nodeId) ? " [" + string.Join(", ", MenuItems(tree, nodeId).Select(m => m.Text + ": " + m.Handler)) + "]" : string.Empty;
			text.AppendFormat("{0}{1}{2}{3}{4}", indent, tree.State.SelectedNodeIds.Contains(nodeId) ? "* " : string.Empty, nodeId, items, Environment.NewLine);
			foreach (TreeNodeWeb node in tree.Nodes.Where(n => n.ParentId == nodeId))
			{
				DescribeTree(text, tree, nodeId, node.Id, indent + "  ");
			}
		}
	}

	/// <summary>Property paths ("A.B.C") on components, and text conversions in the configured culture.</summary>
	internal static class Binder
	{
		private static CultureInfo Culture
		{
			get { return ServerApplication.SysConfig.Culture; }
		}

		internal static object Eval(object target, string path)
		{
			foreach (string name in (path ?? string.Empty).Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (target == null)
				{
					return null;
				}
				PropertyInfo property = target.GetType().GetProperty(name);
				target = property == null ? null : property.GetValue(target, null);
			}
			return target;
		}

		internal static Type TypeOf(object target, string path)
		{
			int dot = path.LastIndexOf('.');
			object owner = dot < 0 ? target : Eval(target, path.Substring(0, dot));
			PropertyInfo property = owner == null ? null : owner.GetType().GetProperty(path.Substring(dot + 1));
			return property == null ? null : property.PropertyType;
		}

		internal static void Set(object target, string path, object value)
		{
			int dot = path.LastIndexOf('.');
			object owner = dot < 0 ? target : Eval(target, path.Substring(0, dot));
			PropertyInfo property = owner == null ? null : owner.GetType().GetProperty(path.Substring(dot + 1));
			if (property != null)
			{
				property.SetValue(owner, value is string ? Parse((string)value, property.PropertyType) : value, null);
			}
		}

		/// <summary>Text typed by a user as a value of the type; "" is the type's null default.</summary>
		internal static object Parse(string text, Type type)
		{
			text = text ?? string.Empty;
			if (type == typeof(string))
			{
				return text;
			}
			if (text.Trim().Length == 0)
			{
				return type == typeof(DateTime) ? NullDefault.DateTimeDefault : type.IsValueType ? Activator.CreateInstance(type) : null;
			}
			if (type.IsEnum)
			{
				return Enum.Parse(type, text, true);
			}
			if (type == typeof(DateTime))
			{
				return DateTime.Parse(text, Culture);
			}
			if (type == typeof(decimal))
			{
				return decimal.Parse(text, NumberStyles.Currency, Culture);
			}
			if (type == typeof(Unit))
			{
				return Unit.Parse(text, CultureInfo.InvariantCulture);
			}
			return Convert.ChangeType(text, type, Culture);
		}

		/// <summary>Null, blank text, the null date or a zero number.</summary>
		internal static bool IsEmpty(object value)
		{
			return Format(value).Trim().Length == 0 || (value is int || value is decimal) && Convert.ToDecimal(value) == 0;
		}

		internal static string Format(object value)
		{
			if (value is DateTime)
			{
				return (DateTime)value == NullDefault.DateTimeDefault ? string.Empty : ((DateTime)value).ToString("d", Culture);
			}
			if (value is decimal)
			{
				return ((decimal)value).ToString("N2", Culture);
			}
			return Convert.ToString(value, Culture) ?? string.Empty;
		}
	}
}
