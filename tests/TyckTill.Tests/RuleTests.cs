using System.Text.Json.Nodes;
using MauiTyckTillApp;
using TyckTill.Helpers;
using TyckTill.Models;
using TyckTill.Services;
using TyckTill.ViewModels;
using Xunit;

namespace TyckTill.Tests;

/// <summary>The rules that the jobs rest on, through the app's own view models and services.</summary>
public class RuleTests
{
    /// <summary>
    /// Both categories have equal Title and Key. The tests expect Felanmälan to enable every row,
    /// and Ordningsstörning to enable only location.
    /// </summary>
    private static readonly Category Felanmälan = new() { Title = "Felanmälan", Key = "Felanmälan" };
    private static readonly Category Ordningsstörning = new() { Title = "Ordningsstörning", Key = "Ordningsstörning" };

    /// <summary>
    /// Every flag defaults to false, so a bare Word() makes no field mandatory.
    /// </summary>
    private static CitizenWord Word(bool location = false, bool description = false, bool photos = false) =>
        new() { Key = "Ord", Title = "Ord", LocationMandatory = location, DescriptionMandatory = description, PhotosMandatory = photos };

    /// <summary>
    /// Only storage is supplied; the first three constructor arguments are null.
    /// </summary>
    private static HomePageViewModel Form(MemoryStorage storage) => new(null, null, null, storage);

    [Fact]
    public void Send_NeedsCategoryTopicEachRequiredFieldAndTheContactsEmailWithFeedback()
    {
        var storage = new MemoryStorage();
        // Empty storage has no category, so sending stays disabled.
        Assert.False(Form(storage).SendCommand.CanExecute(null));

        storage.SetValue(StorageType.Category, Felanmälan);
        Assert.False(Form(storage).SendCommand.CanExecute(null));

        // With a topic that makes nothing mandatory, a category and a topic are enough to send.
        storage.SetValue(StorageType.CitizenWord, Word());
        Assert.True(Form(storage).SendCommand.CanExecute(null));

        // Once all three fields are mandatory, send stays off after the address and the
        // description are stored, and turns on only when a photo is also stored.
        storage.SetValue(StorageType.CitizenWord, Word(location: true, description: true, photos: true));
        Assert.False(Form(storage).SendCommand.CanExecute(null));
        storage.SetValue(StorageType.Address, new GeoPlace { Name = "Sergels torg" });
        storage.SetValue(StorageType.Description, "Text");
        Assert.False(Form(storage).SendCommand.CanExecute(null));
        storage.SetValue(StorageType.Photos, new[] { new Photo { Id = "1" } });
        var form = Form(storage);
        Assert.True(form.SendCommand.CanExecute(null));

        // Wanting feedback with no stored contact disables sending. After the contact is stored, a
        // new form is built and FeedbackWanted is set again on it.
        form.FeedbackWanted = true;
        Assert.False(form.SendCommand.CanExecute(null));
        storage.SetValue(StorageType.Contact, new Contact { Name = "Bo", Email = "bo@exempel.se" });
        form = Form(storage);
        form.FeedbackWanted = true;
        Assert.True(form.SendCommand.CanExecute(null));
    }

    [Fact]
    public void Rows_FollowTheCategoryAndTheTopic()
    {
        var storage = new MemoryStorage();
        var form = Form(storage);
        // The tuple order is topic, location, description, photo, feedback; with no category every
        // row is off.
        Assert.Equal((false, false, false, false, false), (form.CitizenWordEnabled, form.LocationEnabled, form.DescriptionEnabled, form.PhotoEnabled, form.FeedbackEnabled));

        storage.SetValue(StorageType.Category, Felanmälan);
        storage.SetValue(StorageType.CitizenWord, Word(location: true, description: true, photos: true));
        form = Form(storage);
        Assert.Equal((true, true, true, true, true), (form.CitizenWordEnabled, form.LocationEnabled, form.DescriptionEnabled, form.PhotoEnabled, form.FeedbackEnabled));
        Assert.Equal((true, true, true), (form.LocationRequired, form.DescriptionRequired, form.PhotoRequired));

        // The same all-mandatory topic under Ordningsstörning keeps only location enabled and
        // required. Sending stays off because no address was stored in this test.
        storage.SetValue(StorageType.Category, Ordningsstörning);
        form = Form(storage);
        Assert.Equal((true, false, false), (form.LocationEnabled, form.DescriptionEnabled, form.PhotoEnabled));
        Assert.Equal((true, false, false), (form.LocationRequired, form.DescriptionRequired, form.PhotoRequired));
        Assert.False(form.SendCommand.CanExecute(null));
    }

    /// <summary>
    /// These rows are rejected: whitespace only, a missing domain, a domain with no dot, and the
    /// display-name form.
    /// </summary>
    [Theory]
    [InlineData("bo@exempel.se", true)]
    [InlineData("  ", false)]
    [InlineData("bo@", false)]
    [InlineData("bo@exempel", false)]
    [InlineData("Bo <bo@exempel.se>", false)]
    public void Contact_IsSavedOnlyWithANameAndAValidEmail(string email, bool valid)
    {
        var contact = new ContactPageViewModel(new MemoryStorage());
        contact.Initialize();
        contact.FullName = "Bo";
        contact.EmailAddress = email;
        Assert.Equal(valid, contact.SaveCommand.CanExecute(null));

        // A whitespace-only name disables saving even for the one valid email.
        contact.FullName = " ";
        Assert.False(contact.SaveCommand.CanExecute(null));
    }

    [Fact]
    public async Task TopicSearch_FiltersCaseInsensitively_AndKeepsAlphabeticalGroups_AlsoWithNamelessTopics()
    {
        // Adds two Felanmälan topics whose Name is null and empty, so grouping and search must
        // cope with nameless topics.
        using var server = new RunningApp(data =>
        {
            foreach (var name in new[] { null, "" })
                data["Subjects"].AsArray().Add(new JsonObject { ["Name"] = name, ["Value"] = "Namnlös", ["Category"] = "Felanmälan" });
        }, startPhone: false);
        var storage = new MemoryStorage();
        await storage.SetValue(StorageType.Category, Felanmälan);
        var topics = new CitizenWordPageViewModel(storage, new CitizenWordService(new RestService()));
        await topics.Initialize();

        // Formats the result as groups joined by spaces, each written as key, a colon, and its
        // titles joined by commas.
        string Shown() => string.Join(" ", topics.GroupedCitizenWords.Select(g => g.Key + ":" + string.Join(",", g.Select(w => w.Title))));
        // The two nameless topics land in group "_" with empty titles, which gives "_:,". The
        // other groups follow alphabetically: 2 + 2 = 4 topics in the nameless group and K, and 1
        // each in N, P and T.
        Assert.Equal("_:, K:Klotter,Kundvagn N:Nedskräpning P:Potthål T:Trasig gatlykta", Shown());

        // "GATL" matches "Trasig gatlykta" regardless of case.
        topics.SearchTerm = "GATL";
        Assert.Equal("T:Trasig gatlykta", Shown());
        topics.SearchTerm = "xyz";
        Assert.Empty(topics.GroupedCitizenWords);
        // A null term brings back all 7 topics: 5 named and 2 nameless.
        topics.SearchTerm = null;
        Assert.Equal(7, topics.GroupedCitizenWords.Sum(g => g.Count));
    }

    [Fact]
    public void PhotoRemoval_TakesTheShownPhoto_AndDoesNothingPastTheLast()
    {
        var storage = new MemoryStorage();
        storage.SetValue(StorageType.Photos, new[] { "a", "b", "c" }.Select(id => new Photo { Id = id, ImagePath = id + ".jpg" }));
        var photos = new PhotoPageViewModel(new PhotoService(storage, null, null));

        // Positions for a, b, c are 0 to 2, so position 3 is past the last photo and removal
        // leaves the list unchanged.
        photos.ModelPosition = 3;
        photos.RemoveCommand.Execute(null);
        Assert.Equal("a b c", string.Join(" ", photos.Photos.Select(p => p.Id)));

        // Position 2 removes c. The position then moves back to 1, the new last index, and saving
        // becomes possible after the change.
        photos.ModelPosition = 2;
        photos.RemoveCommand.Execute(null);
        Assert.Equal("a b", string.Join(" ", photos.Photos.Select(p => p.Id)));
        Assert.Equal(1, photos.ModelPosition);
        Assert.True(photos.SaveCommand.CanExecute(null));
    }

    [Fact]
    public void SentIssue_HoldsWhatItsCategoryAndFeedbackAllow()
    {
        using var app = new RunningApp();
        var storage = new LocalStorage();
        var galleryPicture = Path.Combine(AppContext.BaseDirectory, "gallery", "02-gatlykta.jpg");
        // Both photos point into the phone's cache folder. Each Send copies files only for the
        // first photosInCache of them, while both are always listed in storage.
        var photos = new[] { "p1", "p2" }.Select(id => new Photo { Id = id, ImagePath = Path.Combine(app.Cache, id + ".jpg") }).ToArray();

        // Clears storage, copies the gallery picture into place, and stores a full issue with
        // contact data. It then sets FeedbackWanted before Initialize on the phone and returns
        // what the screen printed.
        string Send(Category category, bool feedback, int photosInCache)
        {
            storage.Clear();
            foreach (var photo in photos.Take(photosInCache))
                File.Copy(galleryPicture, photo.ImagePath, overwrite: true);
            storage.SetValue(StorageType.Category, category);
            storage.SetValue(StorageType.CitizenWord, new CitizenWord { Key = "Ord", Title = "Ord" });
            storage.SetValue(StorageType.Description, "Min text");
            storage.SetValue(StorageType.Photos, photos);
            storage.SetValue(StorageType.Contact, new Contact { Name = "Bo", Email = "bo@exempel.se", PhoneNumber = "070", AlternativPhoneNumber = "08" });
            return app.Do(() =>
            {
                var submit = App.GetViewModel<SubmitPageViewModel>();
                submit.FeedbackWanted = feedback;
                submit.Initialize();
            });
        }

        // Joins the five text fields, where a missing value gives an empty string, followed by the
        // count of attached photo ids and the count of attachments.
        string Fields() => string.Join("|", new[] { "Description", "CitizenName", "EmailAddress", "PhoneNumber", "PhoneNumber2" }
            .Select(field => (string)RunningApp.LastIssue[field])) + $"|{RunningApp.LastIssue["AttachedPhotoIds"].AsArray().Count}|{RunningApp.LastIssue["Attachments"].AsArray().Count}";

        Send(Felanmälan, feedback: true, photosInCache: 2);
        // Felanmälan with feedback sends every contact field and both photos.
        Assert.Equal("Min text|Bo|bo@exempel.se|070|08|2|2", Fields());

        Send(new Category { Title = "Fråga", Key = "Fråga" }, feedback: true, photosInCache: 2);
        // Under Fråga the two phone numbers are dropped, but the name and email stay.
        Assert.Equal("Min text|Bo|bo@exempel.se|||2|2", Fields());

        Send(Felanmälan, feedback: false, photosInCache: 2);
        // Without feedback, every contact field is empty.
        Assert.Equal("Min text|||||2|2", Fields());

        Assert.Contains("announce: Synpunkten är inskickad.", Send(Ordningsstörning, feedback: true, photosInCache: 2));
        // Ordningsstörning replaces the description, drops the phone numbers, and still lists 2
        // photo ids but uploads 0 attachments.
        Assert.Equal("Ärende för Ordningsstörning|Bo|bo@exempel.se|||2|0", Fields());

        // Files copied earlier stay in the cache, so both are deleted here. The next Send then
        // restores only p1, and 2 ids end up with 1 attachment.
        foreach (var photo in photos)
            File.Delete(photo.ImagePath);
        var partial = Send(Felanmälan, feedback: false, photosInCache: 1);
        Assert.Contains("announce: Din synpunkt skickades in men en eller flera bilder kunde inte skickas in", partial);
        Assert.Equal("Min text|||||2|1", Fields());
    }

    [Fact]
    public async Task LocationService_KeepsFeaturesPerTopicUntilPurged()
    {
        using var server = new RunningApp(startPhone: false);
        var meap = new MeapService(new RestService());
        var locations = new LocationService(meap);
        var klotter = new CitizenWord { Key = "Klotter" };

        // A null topic yields an empty list.
        Assert.Empty(await locations.GetFeaturesByCitizenWord(null));
        Assert.Equal(2, (await locations.GetFeaturesByCitizenWord(klotter)).Count);

        await meap.CreateIssueAsync(new ApiIssue { Category = "Felanmälan", CommonWord = "Klotter", Lat = 59.33, Lng = 18.06 });
        // An issue created after the first fetch does not change the count, because the features
        // for that topic come from the cache.
        Assert.Equal(2, (await locations.GetFeaturesByCitizenWord(klotter)).Count);

        locations.PurgeCache();
        server.StopServer();
        // After a purge, a stopped server yields an empty list. Refetching after the restart gives
        // 2 again, so that empty result was not kept.
        Assert.Empty(await locations.GetFeaturesByCitizenWord(klotter));
        server.StartServer();
        Assert.Equal(2, (await locations.GetFeaturesByCitizenWord(klotter)).Count);
    }

    [Fact]
    public async Task ImageUtil_LeavesAPictureWithinTheLimitsAsItIs()
    {
        var small = await File.ReadAllBytesAsync(Path.Combine(AppContext.BaseDirectory, "gallery", "02-gatlykta.jpg"));

        // Assert.Same requires the same array instance back, not an equal copy, for a picture
        // within 1600 by 1600.
        Assert.Same(small, await new ImageUtil().ResizeImageIfAboveLimits(small, 1600, 1600, "02-gatlykta.jpg"));
    }
}
