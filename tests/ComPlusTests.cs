using System.EnterpriseServices;
using Xunit;

namespace garretra.abcm.Datatier.Tests
{
	public class ComPlusTests
	{
		[Fact]
		public void SharedPropertyGroupsLiveForTheProcess()
		{
			PropertyLockMode lockMode = PropertyLockMode.Method;
			PropertyReleaseMode release = PropertyReleaseMode.Process;
			bool existed;
			new SharedPropertyGroupManager().CreatePropertyGroup("g", ref lockMode, ref release, out existed)
				.CreateProperty("p", out existed).Value = 7;
			var again = new SharedPropertyGroupManager().CreatePropertyGroup("g", ref lockMode, ref release, out existed);
			Assert.True(existed);
			Assert.Equal(7, again.CreateProperty("p", out existed).Value);
			Assert.True(existed);
		}
	}
}
