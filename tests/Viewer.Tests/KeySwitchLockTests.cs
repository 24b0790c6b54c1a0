/*
 * Checks the two key switches over FuncKey. The OR switch is on while any key is held; the AND
 * switch is on only once its keys are all held. Watch records every OnSwitch value, so each test
 * can also check that events fire only when IsOn changes.
 */
using System.Collections.Generic;
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;
using Xunit;

public class KeySwitchLockTests
{
    static List<bool> Watch(IKeySwitch<FuncKey> s) { var seen = new List<bool>(); s.OnSwitch += seen.Add; return seen; }

    [Fact]
    public void OrSwitchLockedWhileAnyKeyHeld()
    {
        var locks = new OrSwitch<FuncKey>();
        var seen = Watch(locks);
        locks.AddKey(FuncKey.CameraMove);
        locks.AddKey(FuncKey.PopupBackground);
        locks.RemoveKey(FuncKey.CameraMove);
        Assert.True(locks.IsOn);
        // Adding a second key, and removing one while another is still held, raise no event, so
        // only one true is recorded.
        Assert.Equal(new[] { true }, seen);
        // Removing a key that is not held leaves IsOn and the event list as they are.
        locks.RemoveKey(FuncKey.Danmen);          // not held: nothing happens
        locks.RemoveKey(FuncKey.PopupBackground);
        Assert.False(locks.IsOn);
        locks.Clear();                            // already off: no event
        Assert.Equal(new[] { true, false }, seen);
    }

    [Fact]
    public void AndSwitchOnOnlyWithEveryKey()
    {
        var all = new AndSwitch<FuncKey>();
        var seen = Watch(all);
        foreach (var key in new[] { FuncKey.CameraMove, FuncKey.SmoothMove, FuncKey.Danmen, FuncKey.LowQuality, FuncKey.NoPhoto, FuncKey.PopupBackground })
            all.AddKey(key);
        // Six keys held is not enough; the switch turns on only after QRCodeReader is added.
        Assert.False(all.IsOn);
        all.AddKey(FuncKey.QRCodeReader);
        // Danmen is already held, so adding it again raises no second true.
        all.AddKey(FuncKey.Danmen);
        Assert.True(all.IsOn && all.HasKey(FuncKey.QRCodeReader));
        all.Clear();
        Assert.False(all.IsOn);
        Assert.Equal(new[] { true, false }, seen);
    }
}
