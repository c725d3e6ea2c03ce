using System;
using System.IO;
using System.Reflection;
using LanveTec.ENFramework;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework.Client.Tests
{
	/// <summary>
	/// What the job tests share: the main window logged in, and the client's internal dialogs and
	/// their handlers, which are reached by name.
	/// </summary>
	static class Driver
	{
		/// <summary>
		/// shows the window before connecting, so its controls can report Visible true
		/// </summary>
		internal static ClientContainerForm Open(string config, string user)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(config));
			ClientContainerForm form = new ClientContainerForm();
			form.Show();
			form.ConnectionView.OpenCentralConnection(null, null, config, user, user, LogModes.NonInteractive);
			return form;
		}

		internal static object New(string typeName)
		{
			// true allows a non-public constructor; the name is looked up in the client assembly's
			// LanveTec.ENFramework.Client namespace
			return Activator.CreateInstance(typeof(ConnectionView).Assembly.GetType("LanveTec.ENFramework.Client." + typeName), true);
		}

		internal static object Call(object target, string method, params object[] args)
		{
			try
			{
				return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				// rethrows the handler's own exception so Assert.Throws sees its type; the stack
				// trace of the inner exception is reset
				throw e.InnerException;
			}
		}

		internal static T Field<T>(object target, string name)
		{
			// non-public instance fields only; a private field of a base type is not found
			return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
		}
	}
}
