/*
 * Checks that ContainsPhrase and EqualsPhrase treat full-width and half-width forms as equal while
 * case still matters.
 */
using Assets.Scripts.Core.Utils;
using Xunit;

public class StringExtensionsTests
{
    [Theory]
    [InlineData("外壁ＡＢＣ色", "ABC", true)]    // full- and half-width letters match
    [InlineData("外壁ABC色", "abc", false)]      // case still matters
    public void ContainsPhraseIgnoresWidth(string text, string phrase, bool expected)
        => Assert.Equal(expected, text.ContainsPhrase(phrase));

    [Theory]
    [InlineData("ｶﾞﾗｽ", "ガラス", true)]        // half-width katakana
    [InlineData("ＡＢＣ", "ABCD", false)]
    public void EqualsPhraseIgnoresWidth(string text, string phrase, bool expected)
        => Assert.Equal(expected, text.EqualsPhrase(phrase));
}
