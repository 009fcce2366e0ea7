/*
 * Checks IngredientConverter.Convert against expected strings with xUnit: scaled volumes, weights
 * and other units, inputs that should yield an empty string, the overload taking a testUnit, and
 * the Match property as it carries between calls on one converter.
 */
using IngredConvert;
using Xunit;
using static IngredConvert.IngredientConverter.Calc;

public class IngredientConverterTests {
    /// <summary>
    /// Each row gives the amount text, the operation, the factor, and the exact expected output.
    /// </summary>
    [Theory]
    // volume
    [InlineData("1 cup 2 tbsp", Mult, 3, "3-1/3c 2 tsp")]
    [InlineData("3 c", Div, 4, "3/4c")]
    [InlineData("1 1/2 tsp", Mult, 1, "1/2 TBSP")]
    [InlineData("0.1 tsp", Mult, 1, "0 (remainder 0.1 tsp)")]
    // weight
    [InlineData("5 #", Div, 3, "1 lb 10 5/8 oz")]
    [InlineData("12 oz", Mult, 1, "3/4 lb")]
    [InlineData("2 pounds 4 ounces", Mult, 1, "2 1/4 lb")]
    // any other unit
    [InlineData("1 egg", Div, 3, "1/3 egg")]
    [InlineData("2 1/2 eggs", Mult, 1, "2 1/2 eggs")]
    [InlineData("1 egg", Div, 3.3, "0.303 egg")]
    [InlineData("20.5 eggs", Mult, 1, "20 eggs")]
    public void ConvertsAmount(string input, IngredientConverter.Calc calc, double mod, string expected) {
        Assert.Equal(expected, new IngredientConverter().Convert(input, calc, mod));
    }

    [Theory]
    [InlineData("")]
    [InlineData("1 cup 2 oz")]
    [InlineData("1 egg 2 apples")]
    public void UnreadableInputGivesEmpty(string input) {
        // Inputs that are empty, mix volume with weight, or name two different units must all give
        // an empty string.
        Assert.Equal("", new IngredientConverter().Convert(input, Mult, 2));
    }

    [Fact]
    public void ConvertsTestUnit() {
        var t = new testUnit { input = "2 lb", calc = Div, mod = 4 };
        Assert.Equal("1/2 lb", new IngredientConverter().Convert(t));
    }

    [Fact]
    public void MatchIsClearedByUnreadableInput() {
        // One instance is reused so the second call shows that unreadable input resets Match to
        // null rather than keeping "1 cup".
        var c = new IngredientConverter();
        Assert.Equal("2 c", c.Convert("1 cup flour", Mult, 2));
        Assert.Equal("1 cup", c.Match);
        Assert.Equal("", c.Convert("flour", Mult, 2));
        Assert.Null(c.Match);
    }
}
