using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Shows the name, description, version and copyright of the product. The name and version
	/// come from the application assembly; the system options may override the name, the
	/// description, the logo and the colour of the product.
	/// </summary>
	internal partial class AboutBoxForm : Form
	{
		private string mProductName;

		/// <summary>
		/// Initializes a new instance of the <see cref="AboutBoxForm"/> class.
		/// </summary>
		public AboutBoxForm()
		{
			InitializeComponent();
			Assembly assembly = Assembly.GetEntryAssembly();
			if (assembly == null)
			{
				assembly = typeof(AboutBoxForm).Assembly;
			}
			this.ProductName = AssemblyProduct(assembly);
			mVersionLabel.Text = string.Format("Version {0}", assembly.GetName().Version);
			mClientVersionLabel.Text = string.Format("ENFramework Client {0}", typeof(AboutBoxForm).Assembly.GetName().Version);
			mCopyrightLabel.Text = AssemblyCopyright(assembly);
			this.Description = AssemblyDescription(assembly);
		}

		/// <summary>
		/// Gets or sets the name of the product shown in the title and the heading.
		/// </summary>
		public new string ProductName
		{
			get { return mProductName; }
			set
			{
				mProductName = value;
				mProductNameLabel.Text = value;
				this.Text = string.Format("About {0}", value);
			}
		}

		/// <summary>
		/// Gets or sets the description of the product.
		/// </summary>
		internal string Description
		{
			get { return mDescriptionTextBox.Text; }
			set { mDescriptionTextBox.Text = value; }
		}

		/// <summary>
		/// Gets or sets the logo of the product.
		/// </summary>
		internal Image LogoPicture
		{
			get { return mLogoPictureBox.Image; }
			set { mLogoPictureBox.Image = value; }
		}

		/// <summary>
		/// Gets or sets the colour of the product, shown behind the logo and the name.
		/// </summary>
		internal Color ProductColor
		{
			get { return mBannerPanel.BackColor; }
			set
			{
				mBannerPanel.BackColor = value;
				// keep the name readable on dark and light colours
				mProductNameLabel.ForeColor = value.GetBrightness() < 0.5f ? Color.White : Color.Black;
			}
		}

		private static string AssemblyProduct(Assembly assembly)
		{
			object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
			if (attributes.Length > 0 && ((AssemblyProductAttribute)attributes[0]).Product.Length > 0)
			{
				return ((AssemblyProductAttribute)attributes[0]).Product;
			}
			return assembly.GetName().Name;
		}

		private static string AssemblyCopyright(Assembly assembly)
		{
			object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
			if (attributes.Length > 0)
			{
				return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
			}
			return "";
		}

		private static string AssemblyDescription(Assembly assembly)
		{
			object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
			if (attributes.Length > 0)
			{
				return ((AssemblyDescriptionAttribute)attributes[0]).Description;
			}
			return "";
		}
	}
}
