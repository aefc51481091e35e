/*
 * Tests how MainViewModel keeps its list in step with the token service, over a fresh TestApp
 * holding three scanned accounts in the order ann, ben, cat. The constructor fills the list with
 * one refresh and only then subscribes to Source.CollectionChanged, so changes holds only the
 * actions raised by each test's own steps. RenameAsync drives the edit screen the list opens and
 * saves a new user name. The tests then read the order back from Source and from the stored
 * tokens.
 */
using System.Collections.Specialized;
using MvvmCross;
using MvvmCross.Commands;
using Pridavex.Core.Services.Interfaces;
using Pridavex.Core.ViewModels;
using Pridavex.Core.ViewModels.EditAccount;
using Xunit;
using static System.Collections.Specialized.NotifyCollectionChangedAction;

namespace Pridavex.Tests;

public class MainViewModelTests
{
    private readonly TestApp app = TestApp.Start();
    private readonly MainViewModel main;
    private readonly List<NotifyCollectionChangedAction> changes = new();

    public MainViewModelTests()
    {
        // Each scan stores a new token, and both tests rely on these three keeping this order.
        foreach (var user in new[] { "ann", "ben", "cat" })
        {
            Assert.True(Tokens.ScanCode($"otpauth://totp/Acme:{user}?secret=JBFHX9CSUMMI2IFV&issuer=Acme").Success);
        }

        main = Mvx.IoCProvider.IoCConstruct<MainViewModel>();
        main.RefreshTokens();
        // Subscribing after the first refresh keeps that initial fill out of changes.
        main.Source.CollectionChanged += (_, e) => changes.Add(e.Action);
    }

    private static ITokenService Tokens => Mvx.IoCProvider.Resolve<ITokenService>();

    private string[] Names => main.Source.Select(x => x.UserName).ToArray();

    private async Task RenameAsync(int row, string userName)
    {
        // OnItemEdit is expected to navigate to an EditAccountViewModel, which the TestApp
        // presenter records last in Shown.
        main.OnItemEdit(row);
        var edit = (EditAccountViewModel)app.Shown.Last();
        edit.EditFieldsViewModel.UserName = userName;
        await ((MvxAsyncCommand)edit.UpdateCommand).ExecuteAsync();
    }

    [Fact]
    public async Task Refresh_replaces_only_a_single_changed_row_and_rebuilds_the_list_otherwise()
    {
        var before = main.Source.ToList();
        main.RefreshTokens();
        // A refresh with nothing changed must raise no event at all.
        Assert.Empty(changes);

        await RenameAsync(1, "bea");
        main.RefreshTokens();
        // With one renamed row the list raises Replace then Move, and the untouched rows keep
        // their instances.
        Assert.Equal([Replace, Move], changes);
        Assert.Equal(["ann", "bea", "cat"], Names);
        Assert.Same(before[0], main.Source[0]);
        Assert.Same(before[2], main.Source[2]);

        changes.Clear();
        await RenameAsync(0, "amy");
        await RenameAsync(2, "cal");
        main.RefreshTokens();
        // With two rows renamed at once, the list raises a single Reset instead.
        Assert.Equal([Reset], changes);
        Assert.Equal(["amy", "bea", "cal"], Names);
    }

    [Fact]
    public void Moved_row_keeps_its_place_in_the_stored_order()
    {
        Assert.True(main.OnItemMove(0, 2));
        // Moving row 0 to 2 raises two Move events, and GetTokens returns the new order.
        Assert.Equal([Move, Move], changes);
        Assert.Equal(["ben", "cat", "ann"], Names);
        Assert.Equal(Names, Tokens.GetTokens().Select(t => t.UserName));

        main.OnItemMove(2, 1);
        // Moving back from 2 to 1 is stored as well, giving ben, ann, cat.
        Assert.Equal(["ben", "ann", "cat"], Tokens.GetTokens().Select(t => t.UserName));
    }
}
