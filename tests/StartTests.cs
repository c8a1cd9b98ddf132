using Xunit;

public class StartTests
{
	[Fact]
	public void LogoGoesThroughLoadingToLobby()
	{
		string log = Start.Run(Start.NewDataDir(), "wait 8");
		int logo = log.IndexOf("[scene] logo"), loading = log.IndexOf("[scene] loading"), lobby = log.IndexOf("[scene] lobby");
		Assert.True(logo >= 0 && loading > logo && lobby > loading, log);
	}
}
