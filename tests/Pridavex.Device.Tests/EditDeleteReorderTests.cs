/*
 * Device tests that drive a phone through text commands to edit, delete and reorder accounts, and
 * check each result on the screen dump and again after a restart on the same data folder.
 * PhoneWith builds a phone with one scanned account per name, and waits for each new row before it
 * adds the next. AssertOrder checks that names appear in a given order in a screen dump. The
 * delete test also resolves the token service and opens the isolated storage file directly, so
 * StartPhone must have started the app before those services are used.
 */
using System.IO.IsolatedStorage;
using MvvmCross;
using Pridavex.Core.Services.Interfaces;
using Pridavex.Core.Services.PromptService;
using Xunit;

namespace Pridavex.Device.Tests;

public class EditDeleteReorderTests
{
    /// <summary>
    /// Adds each account by scanning its link; "+" is tapped again while the app still finishes
    /// the previous add.
    /// </summary>
    private static Device PhoneWith(params string[] users)
    {
        var device = PhoneFixture.StartPhone();
        for (var i = 0; i < users.Length; i++)
        {
            // Tries up to 50 times, 200 ms apart (about 10 s), because the scan only answers
            // "scanned" once the add screen is open; any other reply means the tap and scan are
            // tried again.
            for (var tries = 0; tries < 50; tries++)
            {
                device.Execute("tap #button_add_account");
                if (device.Execute($"scan otpauth://totp/Acme:{users[i]}?secret=JBFHX9CSUMMI2IFV&issuer=Acme") == "scanned")
                    break;
                Thread.Sleep(200);
            }

            // Waits for row i + 1 so the next account is added only after this one shows; for
            // three names the rows awaited are 1, 2 and 3.
            Assert.Contains($"row {i + 1}", PhoneFixture.WaitForScreen(device, $"row {i + 1}"));
        }

        return device;
    }

    private static void AssertOrder(string screen, params string[] users)
    {
        // Searches for each name in quotes so a name cannot match inside a longer one; a missing
        // name gives -1.
        var at = users.Select(u => screen.IndexOf($"\"{u}\"", StringComparison.Ordinal)).ToList();
        // Passes only when every name is found and the positions rise, e.g. 40, 90, 130 passes
        // while 90, 40, 130 fails; the screen dump is the failure message.
        Assert.True(at.All(i => i >= 0) && at.SequenceEqual(at.Order()), screen);
    }

    [Fact]
    public void Job5_swipe_edit_update_shows_the_new_names_also_after_a_restart()
    {
        var device = PhoneWith("alice");
        device.Execute("swipe 1");
        Assert.Contains("swiped open: [Edit] [Delete]", device.Execute("screen"));

        device.Execute("tap Edit");
        Assert.Contains("[alice]", PhoneFixture.WaitForScreen(device, "Update"));
        device.Execute("type #field1 alice2");
        device.Execute("type #field2 Initech");
        device.Execute("tap Update");

        var screen = device.Execute("screen");
        // Update is gone from the screen only once the edit screen has closed.
        Assert.DoesNotContain("Update", screen);
        Assert.Contains("#tvUserName \"alice2\"", screen);
        Assert.Contains("#tvServiceName \"Initech\"", screen);
        PhoneFixture.Restart(device);
        Assert.Contains("#tvUserName \"alice2\"", device.Execute("screen"));
    }

    [Fact]
    public void Job6_swipe_delete_no_keeps_the_account_yes_removes_it()
    {
        var device = PhoneWith("alice", "bob");
        device.Execute("swipe 2");
        device.Execute("tap Delete");
        Assert.Contains("\"Yes\"", device.Execute("screen"));
        device.Execute("tap No");
        Assert.Contains("\"bob\"", device.Execute("screen"));

        // The ID is read before the delete, because afterwards the token list no longer holds it
        // and the storage check below needs it.
        var bob = Mvx.IoCProvider.Resolve<ITokenService>().GetTokens().Single(t => t.UserName == "bob").ID;
        device.Execute("swipe 2");
        device.Execute("tap Delete");
        device.Execute("tap Yes");
        Assert.DoesNotContain("\"bob\"", device.Execute("screen"));
        // Nothing of the deleted account is left in the secure storage file.
        using (var store = new StreamReader(new IsolatedStorageFileStream("Pridavex.Passly.Storage", FileMode.Open, FileAccess.Read, IsolatedStorageFile.GetUserStoreForApplication())))
        {
            Assert.DoesNotContain(bob, store.ReadToEnd());
        }

        PhoneFixture.Restart(device);
        var screen = device.Execute("screen");
        Assert.Contains("\"alice\"", screen);
        Assert.DoesNotContain("\"bob\"", screen);
    }

    [Fact]
    public void Job6_a_confirm_asked_while_no_screen_is_in_front_answers_no()
    {
        PhoneFixture.StartPhone().Execute("background");

        var confirm = Mvx.IoCProvider.Resolve<IPromptService>().ShowConfirmDialogAsync("Delete it?", string.Empty, "Yes", "No");

        // The prompt must finish within 5 s with false instead of waiting for a screen that is not
        // there.
        Assert.True(confirm.Wait(5000));
        Assert.False(confirm.Result);
    }

    [Fact]
    public void Job7_reorder_drag_keeps_the_order_after_a_restart()
    {
        var device = PhoneWith("alice", "bob", "carol");
        device.Execute("menu Reorder");
        Assert.Contains("menu \"Settings\" \"Done\"", device.Execute("screen"));

        // Dragging row 1 to row 3 moves the first account to the end, so alice, bob, carol becomes
        // bob, carol, alice.
        Assert.Equal("dropped at row 3", device.Execute("drag 1 3"));
        AssertOrder(device.Execute("screen"), "bob", "carol", "alice");
        device.Execute("menu Done");
        Assert.DoesNotContain("#ivReorder", device.Execute("screen"));

        PhoneFixture.Restart(device);
        AssertOrder(device.Execute("screen"), "bob", "carol", "alice");
    }
}
