/*
 * Checks FormatNum's number, time and label formatting against fixed strings, with no scene or
 * game state needed.
 */
using Xunit;

public class FormatNumTests {
	[Fact]
	public void FormatsWithSuffixesAndFloorsToDisplayedDigits() {
		Assert.Equal("99999", FormatNum.Format(99999f));
		// 123456 gives 123.4K, not 123.5K: digits past the shown ones are dropped, not rounded.
		Assert.Equal("123.4K", FormatNum.Format(123456f));
		Assert.Equal("-5.3", FormatNum.Format(-5.25f, true));
		Assert.Equal(123400L, FormatNum.FloorDispSD(123456f));
		Assert.Equal(12000L, FormatNum.Floor2SD(12345L));
	}

	[Fact]
	public void FormatsSecondsAndSpacesCamelCase() {
		Assert.Equal("1:15", FormatNum.FormatSecs(75L, 0L));
		Assert.Equal("1:02:05", FormatNum.FormatSecs(3725L, 0L));
		Assert.Equal("0:00:00", FormatNum.FormatSecs(-5L, 3600L));
		Assert.Equal("Idle Mine", FormatNum.CamelSpace("IdleMine"));
		Assert.Equal("AI", FormatNum.CamelSpace("AI"));
	}
}
