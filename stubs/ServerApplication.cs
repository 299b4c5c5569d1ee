// Stand-in for the vendor framework's server application (Welririx.Core.Business and
// Welririx.Core.ServerApplication): component factory, localized strings from Strings.xml, system
// configuration, the signed-in user and the applet's component list. Not the vendor's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Welririx.Core.Data;

namespace Welririx.Core.ServerApplication
{
	public static class Strings
	{
		public static Result LoadLocalString(ref string value, object owner, string stringId, params string[] args)
		{
			return Business.ServerApplication.Strings.LoadLocalString(ref value, owner, stringId, args);
		}

		public static string LoadLocalString(string stringId, object owner)
		{
			return Business.ServerApplication.Strings.LoadLocalString(stringId, owner);
		}
	}

	/// <summary>
	/// Strings.xml beside the program: &lt;strings&gt;&lt;applet name="Class"&gt;&lt;string id="Id"&gt;text...
	/// A missing id gives "" and success; an unreadable file gives an error.
	/// </summary>
	public class LocalStringTable
	{
		private Dictionary<string, string> texts;

		public Result LoadLocalString(ref string value, object owner, string stringId, params string[] args)
		{
			value = NullDefault.StringDefault;
			try
			{
				if (texts == null)
				{
					texts = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Strings.xml"))
						.Descendants("string")
						.ToDictionary(s => s.Parent.Attribute("name").Value + "/" + s.Attribute("id").Value, s => s.Value);
				}
			}
			catch (Exception e)
			{
				return new Result(owner, 1, ResultSeverity.Error, "Unable to read Strings.xml: " + e.Message);
			}
			string text;
			if (texts.TryGetValue(owner.GetType().Name + "/" + stringId, out text))
			{
				value = args != null && args.Length > 0 ? string.Format(text, args) : text;
			}
			return Result.Success;
		}

		public string LoadLocalString(string stringId, object owner)
		{
			string value = NullDefault.StringDefault;
			LoadLocalString(ref value, owner, stringId);
			return value;
		}
	}
}

namespace Welririx.Core.Business
{
	using Welririx.Core.ServerApplication;

	public static class ServerApplication
	{
		private static readonly LocalStringTable strings = new LocalStringTable();
		private static readonly SystemConfiguration sysConfig = new SystemConfiguration();

		/// <summary>Loads this program's Welririx assemblies so that monikers and components resolve.</summary>
		static ServerApplication()
		{
			foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "Welririx*.dll"))
			{
				Assembly.Load(AssemblyName.GetAssemblyName(file));
			}
		}

		/// <summary>The class named by a moniker (its full type name), or null.</summary>
		public static Type FindType(string moniker)
		{
			return AppDomain.CurrentDomain.GetAssemblies()
				.Where(a => a.GetName().Name.StartsWith("Welririx"))
				.Select(a => a.GetType(moniker))
				.FirstOrDefault(t => t != null);
		}

		/// <summary>An instance of the one class that implements T.</summary>
		public static T NewComponent<T>() where T : class
		{
			Type type = AppDomain.CurrentDomain.GetAssemblies()
				.Where(a => a.GetName().Name.StartsWith("Welririx"))
				.SelectMany(a => a.GetTypes())
				.FirstOrDefault(t => typeof(T).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null);
			return type == null ? null : (T)Activator.CreateInstance(type);
		}

		public static T NewComponent<T>(UserContext user) where T : class
		{
			return NewComponent<T>();
		}

		public static LocalStringTable Strings
		{
			get { return strings; }
		}

		public static SystemConfiguration SysConfig
		{
			get { return sysConfig; }
		}
	}

	/// <summary>
	/// The signed-in user, a plain stand-in of sign-in: the employee id comes from WELRIRIX_USER and
	/// the granted access ids from WELRIRIX_ACCESS (comma separated; none when unset).
	/// </summary>
	public class UserContext
	{
		private readonly Welririx.Resources.IEmployee employee;
		private readonly HashSet<int> access;

		public UserContext()
		{
			employee = new Welririx.Resources.Employee();
			employee.EmployeeID = Environment.GetEnvironmentVariable("WELRIRIX_USER") ?? NullDefault.StringDefault;
			access = new HashSet<int>((Environment.GetEnvironmentVariable("WELRIRIX_ACCESS") ?? "")
				.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(a => int.Parse(a.Trim())));
		}

		public Welririx.Resources.IEmployee Employee
		{
			get { return employee; }
		}

		public bool HasAccess(int accessId)
		{
			return access.Contains(accessId);
		}

		public IDataProvider GetProvider()
		{
			return DataProvider.Current;
		}
	}

	/// <summary>System settings: the culture from WELRIRIX_CULTURE, en-US by default.</summary>
	public class SystemConfiguration
	{
		public CultureInfo Culture
		{
			get { return CultureInfo.GetCultureInfo(Environment.GetEnvironmentVariable("WELRIRIX_CULTURE") ?? "en-US"); }
		}
	}

	/// <summary>The components an applet works with, by id, for the applet's session.</summary>
	public class ComponentList
	{
		private readonly Dictionary<string, object> components = new Dictionary<string, object>();

		public void Add(object component, string id)
		{
			components[id] = component;
		}

		public T GetById<T>(string id)
		{
			object component = GetByID(id);
			return component is T ? (T)component : default(T);
		}

		public object GetByID(string id)
		{
			object component;
			return components.TryGetValue(id, out component) ? component : null;
		}
	}
}
