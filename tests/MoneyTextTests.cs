/*
 * Checks that ToolMoney.CalTextMoney shows one decimal, adding k or M for thousands and millions,
 * sign kept.
 */
using Xunit;

public class MoneyTextTests
{
	[Theory]
	[InlineData(999, "999.0")]
	[InlineData(1234567, "1.2M")]
	[InlineData(-2500, "-2.5k")]
	public void CalTextMoney_shortens_with_a_thousands_suffix(int money, string text)
	{
		Assert.Equal(text, ToolMoney.CalTextMoney(money));
	}
}
