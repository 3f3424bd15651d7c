using Xunit;

public class FormatNumTests {
	[Theory]
	[InlineData(99999f, false, "99999")]
	[InlineData(123456f, false, "123.4K")]
	[InlineData(25000000f, false, "25M")]
	[InlineData(12f, true, "+12")]
	[InlineData(-5.25f, true, "-5.3")]
	public void FormatsWithSuffixes(float num, bool withSign, string expected) {
		Assert.Equal(expected, FormatNum.Format(num, withSign));
	}

	[Fact]
	public void RoundsDownToDisplayedDigits() {
		Assert.Equal(123400L, FormatNum.FloorDispSD(123456f));
		Assert.Equal(12000L, FormatNum.Floor2SD(12345L));
	}

	[Theory]
	[InlineData(75L, 0L, "1:15")]
	[InlineData(3725L, 0L, "1:02:05")]
	[InlineData(-5L, 3600L, "0:00:00")]
	public void FormatsSeconds(long secs, long max, string expected) {
		Assert.Equal(expected, FormatNum.FormatSecs(secs, max));
	}

	[Fact]
	public void SpacesCamelCase() {
		Assert.Equal("Idle Mine", FormatNum.CamelSpace("IdleMine"));
		Assert.Equal("AI", FormatNum.CamelSpace("AI"));
	}
}
