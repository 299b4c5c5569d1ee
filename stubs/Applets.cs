// Stand-in for the vendor framework's applet classes (Welririx.UI.Web): the base classes the applets
// derive from, their view context and the batch scheduler's task interface. The host (AppletHost)
// drives them. Not the vendor's code.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.UI.Web.Events
{
	public delegate Result EventDelegate(params object[] values);
}

namespace Welririx.Core.BatchProcessing
{
	/// <summary>What the batch scheduler calls on a task's configuration applet.</summary>
	public interface ICalendarBasedTaskApplet
	{
		string TaskConfig { get; set; }

		string TaskConfigPageName { get; }

		Result InitViewEx(object key, string id, string config);

		Result InitViewEx(object key, string id, string config, int taskKey);

		Result GetCondition(int scheduleKey, out object condition);

		Result OnValidate();
	}
}

namespace Welririx.UI.Web
{
	public enum PageValidationMode
	{
		Dynamic,
	}

	public class ViewContext
	{
		internal Window Window { get; set; }

		/// <summary>The posted values of the view's value controls, by control id.</summary>
		public IDictionary ControlValues
		{
			get
			{
				Hashtable values = new Hashtable();
				foreach (WebControl control in Window.ValueControls())
				{
					values[control.ID] = Window.GetValue(control);
				}
				return values;
			}
		}

		public string SourceID { get; internal set; }
	}

	public abstract class VisualApplet
	{
		private readonly ComponentList compList = new ComponentList();
		private readonly ViewContext vContext = new ViewContext();

		internal Window Window
		{
			get { return vContext.Window; }
			set { vContext.Window = value; }
		}

		protected abstract string PageUrl { get; }

		protected string PagePath
		{
			get { return "Billing"; }
		}

		protected virtual void CleanUpStateSettings()
		{
		}

		protected virtual Result SetDefaultValues()
		{
			return Result.Success;
		}

		protected virtual Result InitialLoad()
		{
			return Result.Success;
		}

		protected virtual Result InitialLoad(string controlId)
		{
			return Result.Success;
		}

		public virtual Result InitView()
		{
			return Result.Success;
		}

		public virtual Result InitView(object parameter)
		{
			return Result.Success;
		}

		#region Host entry points
		internal void CleanUp()
		{
			CleanUpStateSettings();
		}

		internal Result DefaultValues()
		{
			return SetDefaultValues();
		}

		internal Result Load(string containerId)
		{
			return containerId == null ? InitialLoad() : InitialLoad(containerId);
		}

		internal ComponentList Components
		{
			get { return compList; }
		}

		internal ViewContext Context
		{
			get { return vContext; }
		}
		#endregion

		protected ComponentList CompList
		{
			get { return compList; }
		}

		protected UserContext CurrentUser
		{
			get { return Window.Host.User; }
		}

		protected ViewContext VContext
		{
			get { return vContext; }
		}

		protected Page Page
		{
			get { return Window.Page; }
		}

		protected PageValidationMode PageValidationMode { get; set; }

		protected bool IsClean { get; set; }

		#region State
		protected void SaveStateValue(string key, object value)
		{
			Window.Host.State(this)[key] = value;
		}

		protected T GetStateValue<T>(string key)
		{
			object value = GetStateValue(key);
			if (value == null)
			{
				return default(T);
			}
			return value is T ? (T)value : (T)Convert.ChangeType(value, typeof(T), CultureInfo.CurrentCulture);
		}

		protected object GetStateValue(string key)
		{
			object value;
			return Window.Host.State(this).TryGetValue(key, out value) ? value : null;
		}

		protected void ClearStateValue(string key)
		{
			Window.Host.State(this).Remove(key);
		}
		#endregion

		#region Controls
		protected object GetControlValue(string controlId)
		{
			return Window.GetValue(Window.Find(controlId));
		}

		protected object GetControlValueContaining(string controlIdPart)
		{
			return Window.GetValue(Window.FindContaining(controlIdPart));
		}

		protected T GetControlValueContaining<T>(string controlIdPart)
		{
			object value = GetControlValueContaining(controlIdPart);
			return value is T ? (T)value : default(T);
		}

		protected T GetControlValContaining<T>(string controlIdPart)
		{
			return GetControlValueContaining<T>(controlIdPart);
		}

		protected Result SetControlValue(string controlId, object value)
		{
			return SetValue(Window.Find(controlId), controlId, value);
		}

		protected Result SetControlValueContaining(string controlIdPart, object value)
		{
			return SetValue(Window.FindContaining(controlIdPart), controlIdPart, value);
		}

		private Result SetValue(System.Web.UI.Control control, string controlId, object value)
		{
			if (control == null)
			{
				return new Result(this, 1, ResultSeverity.Error, "Control " + controlId + " is not on the view.");
			}
			Window.SetValue(control, value);
			return Result.Success;
		}

		protected string GetDecoratedName(string controlId)
		{
			return controlId;
		}

		protected System.Web.UI.Control FindControl(string controlId)
		{
			return Window.FindLoaded(controlId);
		}

		protected T FindControl<T>(string controlId)
		{
			object control = Window.FindLoaded(controlId);
			return control is T ? (T)control : default(T);
		}

		protected Result ShowControl(string controlId, bool visible)
		{
			Window.Find(controlId).Visible = visible;
			return Result.Success;
		}

		protected Result SetControlStyle(string controlId, string styleName, string styleValue)
		{
			((WebControl)Window.Find(controlId)).Style[styleName] = styleValue;
			return Result.Success;
		}

		protected bool ValidatePageControls()
		{
			return Window.Validate();
		}
		#endregion

		#region Views, children and message boxes
		protected Result SetViewPage(string url)
		{
			return Window.Request("page", url, 0, 0, null);
		}

		protected Result SetViewTabTitle(string title)
		{
			Window.Title = title;
			return Result.Success;
		}

		protected Result SwapView(string containerId, string url)
		{
			return Window.Host.Swap(Window, containerId, url);
		}

		protected object NewComponent(string moniker, UserContext user)
		{
			return Activator.CreateInstance(ServerApplication.FindType(moniker));
		}

		protected Result CallChildApplet(string moniker, EventDelegate onClose, params object[] args)
		{
			return Window.Host.OpenApplet(Window, moniker, onClose, args);
		}

		protected Result OpenMessageBox(string message)
		{
			return OpenMessageBox(message, CmdShowMessageBox.MessageBoxType.Ok);
		}

		protected Result OpenMessageBox(string message, CmdShowMessageBox.MessageBoxType type)
		{
			return OpenMessageBox(message, type, null);
		}

		protected Result OpenMessageBox(string message, CmdShowMessageBox.MessageBoxType type, EventDelegate onClose, params CmdShowMessageBox.MessageBoxButton[] buttons)
		{
			return OpenMessageBox(message, type, null, null, 0, 0, false, onClose, buttons);
		}

		protected Result OpenMessageBox(string message, CmdShowMessageBox.MessageBoxType type, int width, int height, bool flag, string title, string extra)
		{
			return OpenMessageBox(message, type, title, extra, width, height, flag, null);
		}

		protected Result OpenMessageBox(string message, CmdShowMessageBox.MessageBoxType type, string title, string extra, int width, int height, bool flag, EventDelegate onClose, params CmdShowMessageBox.MessageBoxButton[] buttons)
		{
			return Window.Host.ShowMessage(Window, message, type, title, onClose, buttons);
		}
		#endregion
	}

	public abstract class ChildVisualApplet : VisualApplet
	{
		protected Result OpenModalWindow(string url, int width, int height, string title)
		{
			return Window.Request("modal window", url, width, height, title);
		}

		protected Result CloseModalView(bool flag, params object[] returnValues)
		{
			return Window.Host.CloseWindow(Window, returnValues);
		}

		protected Result CloseModalView(params object[] returnValues)
		{
			return Window.Host.CloseWindow(Window, returnValues);
		}
	}

	public abstract class InfoViewerApplet : VisualApplet
	{
		/// <summary>The key shown and the component that holds it; the host hands Next and Previous the key
		/// the user gives, so nothing is kept here.</summary>
		protected void InitInfoViewer(int key, string componentId)
		{
		}

		protected Result OpenWindow(string url, int width, int height)
		{
			return Window.Request("window", url, width, height, null);
		}

		public virtual Result DefaultSaveRule()
		{
			return Result.Success;
		}

		public virtual Result InfoNextButtonClicked(object value, bool windowClosed)
		{
			return Result.Success;
		}

		public virtual Result InfoPreviousButtonClicked(object value, bool windowClosed)
		{
			return Result.Success;
		}
	}

	/// <summary>An applet hosted in a control of the batch scheduler's task page.</summary>
	public abstract class ContainedVisualApplet : VisualApplet
	{
		public virtual Result OnValidate()
		{
			return Result.Success;
		}
	}
}
