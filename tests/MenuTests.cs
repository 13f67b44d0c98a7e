using Xunit;

public class MenuTests
{
	[Fact]
	public void StartRegistersCoursesAndShowsTitle()
	{
		string output = Run.Player("click BtnPlay");
		Assert.Contains("Screen: id=Title", output);
		Assert.Contains("MainCanvas/CreatorLocked", output);
		Assert.Contains("Screen: id=CourseSelect", output);
		Assert.Contains("BaaginnersBasics/Unlocked", output);
		Assert.Contains("TheLastStraw/Locked", output);
	}
}
