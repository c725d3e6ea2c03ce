using System.Reflection;
using Xunit;

namespace LanveTec.ENFramework.Client.Tests
{
	public class BuildTests
	{
		[Fact]
		public void ClientAssemblyLoads()
		{
			Assembly client = typeof(LanveTec.ENFramework.Client.CancelReconnectException).Assembly;
			Assert.Equal("LanveTec.ENFramework.Client", client.GetName().Name);
		}
	}
}
