/*
 * Checks foundation pieces that need no level: FadeHelper timing and reversal, TTScript
 * conditional and function bodies, TTMathf angle differences and font text measurement. The script
 * and font checks run on the game thread through GameHost.Do because they touch the global script
 * root and the drawing system; the fade and angle checks run directly on the test thread.
 */
using System;
using Tuna;
using Xunit;
using ZalsaLix;

public class FoundationTests
{
    [Fact]
    public void FadesReachFullAlphaInTheirDurationAndReverseFromWhereTheyAre()
    {
        FadeHelper fade = new FadeHelper(FadeHelper.Transition.EaseOut, FadeHelper.Transition.EaseIn, 0.75f);
        fade.FadeIn();
        // The assertions need 22 fixed steps to total under the 0.75 duration and the 23rd to
        // reach it.
        for (int i = 0; i < 22; i++) fade.Update(App.FixedDeltaTime);
        Assert.False(fade.IsComplete());
        fade.Update(App.FixedDeltaTime);
        Assert.True(fade.IsComplete() && fade.IsFadingIn());
        Assert.Equal(1.0f, fade.Alpha());

        fade.FadeOut();
        fade.Update(0.3f);
        float alpha = fade.Alpha();
        Assert.InRange(alpha, 0.01f, 0.99f);
        fade.FadeIn();
        fade.Update(0.0f);
        // A reversal starts from the current alpha, so a zero-length update leaves it unchanged to
        // three places.
        Assert.Equal(alpha, fade.Alpha(), 3);
    }

    /// <summary>
    /// Set and Add in a skipped if branch or in a function body run only when that code runs.
    /// </summary>
    [Fact]
    public void ScriptAssignmentsRunOnlyWhereTheScriptRuns()
    {
        string[] values = GameHost.Do(() =>
        {
            // The script parses into the shared root, so the root is saved here and put back once
            // the script has run.
            TTSetting root = TTScript.sRoot;
            TTScript script = new TTScript();
            script.Parse("SetRoot ScriptRule\nSet List first\nif ScriptRule.Unset == true\nSet Skipped 1\nAdd List skipped\nendif\nfunc AddOne\nAdd List one\nendfunc");
            string defined = TTScript.Get("ScriptRule.List").String;
            script.Call("AddOne");
            TTScript.sRoot = root;
            return new[] { defined, TTScript.Get("ScriptRule.List").String, TTScript.Exists("ScriptRule.Skipped").ToString() };
        });
        // Parse runs the top-level Set but not the skipped branch, so Skipped never exists; the
        // function body runs only on Call, appending one after a comma.
        Assert.Equal(new[] { "first", "first,one", "False" }, values);
    }

    [Fact]
    public void AngularDifferenceTakesTheShortWayRound()
    {
        // 0.1 and 2π−0.1 are 0.2 apart across zero; the sign gives the direction of the short way.
        Assert.Equal(0.2f, TTMathf.AngularDifference(0.1f, TTMathf.Pi2 - 0.1f), 4);
        Assert.Equal(-0.2f, TTMathf.AngularDifference(TTMathf.Pi2 - 0.1f, 0.1f), 4);
        // 5π reduces to π, so its difference from 0.5 is π−0.5 in size.
        Assert.Equal(TTMathf.Pi - 0.5f, Math.Abs(TTMathf.AngularDifference(5 * TTMathf.Pi, 0.5f)), 4);
    }

    [Fact]
    public void TheFontMeasuresTextByItsGlyphWidths()
    {
        // Waits for the fonts to be loaded before measuring.
        GameHost.Until(() => ResourceManager.sFonts != null);
        float wide = GameHost.Do(() => { float w, h; App.sDrawing.MeasureText("WWWW", 1.0f, out w, out h); return w; });
        float narrow = GameHost.Do(() => { float w, h; App.sDrawing.MeasureText("iiii", 1.0f, out w, out h); return w; });
        float both = GameHost.Do(() => { float w, h; App.sDrawing.MeasureText("WWWWiiii", 1.0f, out w, out h); return w; });
        Assert.True(wide > narrow * 2);
        // The widths of the two runs add exactly, to four places, into the width of the combined
        // string.
        Assert.Equal(wide + narrow, both, 4);
    }
}
