using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Xunit;

namespace TyckTill.Tests;

/// <summary>Each job of the app, run from its start as a user would, through the phone stand-in.</summary>
public class JobTests
{
    private static readonly string[] ChooseKlotter =
        { "tap Tyck till", "tap Välj typ av synpunkt", "tap Felanmälan", "tap Välj ämne", "tap Klotter" };

    [Fact]
    public void StartPage_ShowsServerMessageAndVersion_AndDisablesTyckTillWithoutAccess()
    {
        using (var app = new RunningApp())
        {
            Assert.Contains("label: Under julhelgen kan handläggningen ta längre tid än vanligt.", app.Screen);
            Assert.Contains("label: Version 2.3.45", app.Screen);
            Assert.Contains("button: Tyck till\n", app.Screen);
        }

        using (var app = new RunningApp(data => { data["LowestVersionWithAccess"] = "3.0"; data["Message"] = ""; }))
        {
            Assert.Contains("button: Tyck till [disabled]", app.Screen);
            Assert.DoesNotContain("Under julhelgen", app.Screen);
        }

        using (var app = new RunningApp(startServer: false))
        {
            Assert.DoesNotContain("error:", app.Screen);
            Assert.Contains("button: Tyck till\n", app.Screen);
        }
    }

    [Fact]
    public void Enter_ShowsTheForm_AndAlertsWhenTheServerIsGone()
    {
        using var app = new RunningApp();

        Assert.StartsWith("== Din synpunkt ==", app.Do("tap Tyck till"));
        Assert.Contains("row: Välj typ av synpunkt *", app.Screen);
        Assert.Contains("row: Välj ämne * [disabled]", app.Screen);

        app.Do("back");
        app.StopServer();
        Assert.Contains("alert: Fel |", app.Do("tap Tyck till"));
    }

    [Fact]
    public void Help_ShowsTheServersTextForEachPage_AndBackReturns()
    {
        using var app = new RunningApp();
        var pages = new (string Open, string Heading)[]
        {
            ("screen", "Om appen"),
            ("tap Tyck till", "Din synpunkt Fyll i raderna"),
            ("tap Välj typ av synpunkt", "Typ av synpunkt"),
            ("tap Felanmälan", null),
            ("tap Välj ämne", "Ämne Sök eller bläddra"),
            ("back", null),
            ("tap Välj plats", "Plats Sök en adress"),
            ("back", null),
            ("tap Ange beskrivning", "Beskrivning Beskriv"),
            ("back", null),
            ("tap Bifoga bilder", "Bilder En bild"),
            ("back", null),
            ("tap Återkoppling önskas", null),
            ("tap Ange kontaktuppgifter", "Kontaktuppgifter Ange namn"),
        };

        foreach (var (open, heading) in pages)
        {
            var page = app.Do(open).Split('\n').Last(l => l.StartsWith("== "));
            if (heading == null)
                continue;

            Assert.Contains($"web: {heading}", app.Do("tap HelpIcon"));
            Assert.StartsWith("== Hjälp ==", app.Screen);
            Assert.DoesNotContain("**", app.Screen);
            Assert.Contains(page, app.Do("back"));
        }
    }

    [Fact]
    public void Category_ListsTheServersCategories_AndPickingOneEnablesItsRows()
    {
        using var app = new RunningApp();

        var list = app.Do("tap Tyck till", "tap Välj typ av synpunkt");
        Assert.Contains("item: Beröm\nitem: Felanmälan\nitem: Fråga\nitem: Idé\nitem: Klagomål\nitem: Ordningsstörning\n", list);

        var form = app.Do("tap Felanmälan");
        Assert.Contains("row: Välj typ av synpunkt | Felanmälan *", form);
        Assert.Contains("row: Välj ämne *\n", form);
        Assert.Contains("row: Ange beskrivning\n", form);
        Assert.Contains("row: Bifoga bilder\n", form);

        Assert.Contains("alert: Nyhet! |", app.Do("tap Välj typ av synpunkt", "tap Ordningsstörning"));
        form = app.Do("answer Ok");
        Assert.Contains("row: Välj typ av synpunkt | Ordningsstörning *", form);
        Assert.Contains("row: Ange beskrivning [disabled]", form);
        Assert.Contains("row: Bifoga bilder [disabled]", form);
    }

    [Fact]
    public void Topic_IsGroupedAlphabetically_Searchable_AndMarksTheRowsItRequires()
    {
        using var app = new RunningApp();

        var topics = app.Do("tap Tyck till", "tap Välj typ av synpunkt", "tap Felanmälan", "tap Välj ämne");
        Assert.Contains("group: K\nitem: Klotter\nitem: Kundvagn\ngroup: N\nitem: Nedskräpning\ngroup: P\nitem: Potthål\ngroup: T\nitem: Trasig gatlykta\n", topics);
        Assert.Contains("entry \"Sök\": KL\ngroup: K\nitem: Klotter\n== ", app.Do("type Sök = KL") + "== ");
        Assert.Contains("label: Sökningen gav inget resultat", app.Do("type Sök = zz"));

        var form = app.Do("type Sök =", "tap Klotter");
        Assert.Contains("row: Välj ämne | Klotter *", form);
        Assert.Contains("row: Välj plats *", form);
        Assert.Contains("row: Ange beskrivning *", form);
        Assert.Contains("row: Bifoga bilder *", form);

        Assert.Contains("row: Välj ämne *\n", app.Do("tap Välj typ av synpunkt", "tap Fråga"));
        Assert.Contains("row: Välj ämne | Parkering *", app.Do("tap Välj ämne", "tap Parkering", "tap Välj typ av synpunkt", "tap Klagomål"));
    }

    [Fact]
    public void Place_FromSearchMapOrOwnPosition_IsSavedOnTheForm_OnlyInsideTheCity()
    {
        using (var located = new RunningApp(position: new Location(59.3258, 18.0736)))
        {
            located.Do(ChooseKlotter);
            var here = located.Do("tap Välj plats", "tap UserLocation");
            Assert.Contains("Din synpunkt (59.3258, 18.0736)", here);
            Assert.Contains("entry \"Sök adress\": Slottsbacken 1", here);
            PhoneStandIn.Device.SetPosition(null);
            var lost = located.Do("tap UserLocation");
            Assert.DoesNotContain("error:", lost);
            Assert.Contains("button: UserLocation [disabled]", lost);
            Assert.Contains("row: Välj plats | Slottsbacken 1 *", located.Do("tap Spara"));
        }

        using var app = new RunningApp();
        app.Do(ChooseKlotter);
        Assert.Contains("button: UserLocation [disabled]", app.Do("tap Välj plats"));
        var suggestions = app.Do("type Sök adress = Kun");
        Assert.Contains("item: Kungsgatan 10 | Adress, Stockholm\nitem: Kungsträdgården | Plats, Stockholm\nitem: Kungens kurva | Plats, Huddinge\n", suggestions);
        app.StopServer();
        Assert.DoesNotContain("error:", app.Do("type Sök adress = Kung"));
        var notFound = app.Do("tap Kungsgatan 10");
        Assert.DoesNotContain("error:", notFound);
        Assert.Contains("button: Spara [disabled]", notFound);
        Assert.DoesNotContain("error:", app.Do("tapmap 59.3327 18.065"));
        app.StartServer();
        Assert.Contains("; Din synpunkt (59.3358, 18.0707)\n", app.Do("type Sök adress = Kun", "tap Kungsgatan 10"));

        var outside = app.Do("tapmap 59.36 18.0");
        Assert.Contains("alert: Annan kommun |", outside);
        Assert.Contains("Solna", outside);
        Assert.Contains("button: Spara [disabled]", app.Do("answer Ok"));

        var inside = app.Do("tapmap 59.3327 18.065");
        Assert.Contains("entry \"Sök adress\": Sergels torg", inside);
        Assert.Contains("row: Välj plats | Sergels torg *", app.Do("tap Spara"));
    }

    [Fact]
    public void ExistingIssue_ShowsItsInfoOnAPinTap_AndCanBeFollowedByEmail()
    {
        using var app = new RunningApp();
        app.Do(ChooseKlotter);
        var map = app.Do("tap Välj plats");
        Assert.DoesNotContain("error:", map);
        Assert.Contains("map: Inkommen (59.333, 18.0655); Klar (59.3311, 18.0705)\n", map);
        app.StopServer();
        Assert.DoesNotContain("error:", app.Do("tappin 59.3311 18.0705"));
        app.StartServer();

        var done = app.Do("tappin 59.3311 18.0705");
        Assert.Contains("label: Klottret är sanerat\nlabel: Status: Klar\nlabel: Anmäld: 2026-10-14\nlabel: Kommentar: Tack för din anmälan!\nimage: ", done);

        Assert.Contains("label: Klotter\nlabel: Status: Inkommen\nlabel: Anmäld: 2026-11-02\n", app.Do("tappin 59.333 18.0655"));
        Assert.Contains("entry \"E-post\": eva@\nbutton: Skicka [disabled]", app.Do("type E-post = eva@"));

        app.StopServer();
        Assert.Contains("alert: Fel |", app.Do("type E-post = eva@ek.se", "tap Skicka"));
        Assert.Contains("entry \"E-post\": eva@ek.se\nbutton: Skicka\n", app.Do("answer Ok"));

        app.StartServer();
        var followed = app.Do("tap Skicka");
        Assert.Contains("label: Du har markerat denna felanmälan som viktig", followed);
        Assert.DoesNotContain("E-post", followed);
        Assert.Equal("eva@ek.se", (string)RunningApp.IssueById("TT-1001")["Followers"][0]);

        Assert.DoesNotContain("Status:", app.Do("tapmap 59.3327 18.065"));
    }

    [Fact]
    public void Description_IsSavedOnTheForm_AndLeavingUnsavedAsks()
    {
        using var app = new RunningApp();
        app.Do(ChooseKlotter);
        app.Do("tap Ange beskrivning");
        double editorHeight = 0;
        app.Do(() => editorHeight = Shell.Current.CurrentPage.FindByName<Editor>("MyEditor").HeightRequest);
        var display = DeviceDisplay.MainDisplayInfo;
        Assert.Equal(display.Height / display.Density / 5, editorHeight, 3);

        Assert.Contains("row: Ange beskrivning | Klotter på väggen *", app.Do("type Skriv här... = Klotter på väggen", "tap Spara"));

        Assert.Contains("alert: Osparade förändringar |", app.Do("tap Ange beskrivning", "type Skriv här... = Nytt", "back"));
        Assert.Contains("row: Ange beskrivning | Nytt *", app.Do("answer Spara"));

        app.Do("tap Ange beskrivning", "type Skriv här... = Bort", "back");
        Assert.Contains("row: Ange beskrivning | Nytt *", app.Do("answer Ångra förändringar"));
    }

    [Fact]
    public void QrCode_IsReadIntoTheDescription_WithoutItsScheme_OnANewLine()
    {
        using var app = new RunningApp();
        app.Do(ChooseKlotter);

        Assert.Contains("entry \"Skriv här...\": talnetro.se/vagn/4711\n", app.Do("tap Ange beskrivning", "tap QrCode", "scan https://talnetro.se/vagn/4711"));
        Assert.Contains("entry \"Skriv här...\": Vagn i ån\nVAGN-22\nbutton: Spara\n", app.Do("type Skriv här... = Vagn i ån", "tap QrCode", "scan VAGN-22"));
    }

    [Fact]
    public void Photos_AreCopiedIntoTheCache_Removed_Saved_OrDroppedOnCancel()
    {
        using var app = new RunningApp();
        app.Do(ChooseKlotter);

        Assert.Contains("sheet: Lägg till | Ta bild, Välj befintlig, Avbryt", app.Do("tap Bifoga bilder", "tap AddIcon"));
        app.Do("answer Välj befintlig", "tap AddIcon", "answer Ta bild");
        Assert.Equal(2, app.Screen.Split('\n').Count(l => l.StartsWith($"image: {app.Cache}/")));
        Assert.Equal(2, Directory.GetFiles(app.Cache).Length);

        Assert.Single(app.Do("tap DeleteIcon").Split('\n'), l => l.StartsWith("image: "));
        Assert.Contains("row: Bifoga bilder | 1 bild tillagd *", app.Do("tap Spara"));
        Assert.Single(Directory.GetFiles(app.Cache));

        app.Do("tap Bifoga bilder", "tap AddIcon", "answer Välj befintlig", "tap AddIcon", "answer Välj befintlig");
        Assert.Contains("row: Bifoga bilder | 3 bilder tillagda *", app.Do("tap Spara"));

        app.Do("tap Bifoga bilder", "tap AddIcon", "answer Välj befintlig", "tap DeleteIcon", "tap AddIcon", "answer Välj befintlig", "back");
        Assert.Contains("row: Bifoga bilder | 3 bilder tillagda *", app.Do("answer Ångra förändringar"));
        Assert.Equal(3, Directory.GetFiles(app.Cache).Length);
        Assert.Equal(3, app.Do("tap Bifoga bilder").Split('\n').Count(l => l.StartsWith("image: ")));
    }

    [Fact]
    public void Feedback_AddsTheContactRow_AndContactIsSavedWithNameAndValidEmail()
    {
        using var app = new RunningApp();
        app.Do("tap Tyck till", "tap Välj typ av synpunkt", "tap Ordningsstörning", "answer Ok");

        Assert.Contains("alert: Återkoppling |", app.Do("tap Återkoppling önskas"));
        Assert.Contains("row: Ange kontaktuppgifter *", app.Do("answer Ok"));

        var contact = app.Do("tap Ange kontaktuppgifter");
        Assert.DoesNotContain("Telefonnummer", contact);
        Assert.Contains("button: Spara [disabled]", app.Do("type Namn = Bo", "type E-post = bo@exempel"));
        Assert.Contains("row: Ange kontaktuppgifter | Kontaktuppgifter angivna *", app.Do("type E-post = bo@exempel.se", "tap Spara"));

        Assert.Contains("entry \"Telefonnummer\":", app.Do("tap Välj typ av synpunkt", "tap Felanmälan", "tap Ange kontaktuppgifter"));
    }

    [Fact]
    public void Send_StoresTheIssue_UploadsThePhotos_AndRetriesAfterFailures()
    {
        using var app = new RunningApp();
        app.Do(ChooseKlotter);
        app.Do("tap Välj plats", "type Sök adress = Slott", "tap Slottsbacken 1", "tap Spara");
        app.Do("tap Ange beskrivning", "type Skriv här... = Klotter på porten", "tap Spara");
        Assert.Contains("button: Skicka [disabled]", app.Screen);
        app.Do("tap Bifoga bilder", "tap AddIcon", "answer Välj befintlig", "tap AddIcon", "answer Välj befintlig", "tap Spara");
        app.Do("tap Återkoppling önskas", "tap Ange kontaktuppgifter", "type Namn = Bo", "type E-post = bo@exempel.se", "type Telefonnummer = 070-1234567", "tap Spara");

        var sent = app.Do("tap Skicka");
        Assert.Contains("announce: 50 procent", sent);
        Assert.Contains("announce: Synpunkten är inskickad.", sent);
        Assert.Contains("label: Tack!", sent);
        var issue = RunningApp.LastIssue;
        Assert.Equal(("Felanmälan", "Klotter", "Klotter på porten", "Slottsbacken 1", "Bo", "bo@exempel.se", "070-1234567"),
            ((string)issue["Category"], (string)issue["CommonWord"], (string)issue["Description"], (string)issue["IssueAddress"],
             (string)issue["CitizenName"], (string)issue["EmailAddress"], (string)issue["PhoneNumber"]));
        Assert.Equal(2, issue["Attachments"].AsArray().Count);
        using (var picture = SkiaSharp.SKBitmap.Decode(Convert.FromBase64String((string)issue["Attachments"][0]["ImageData"])))
            Assert.Equal((1600, 1200), (picture.Width, picture.Height));

        var next = app.Do("tap Avsluta", "tap Tyck till", "tap Välj typ av synpunkt", "tap Fråga", "tap Återkoppling önskas");
        Assert.Contains("row: Ange kontaktuppgifter | Kontaktuppgifter angivna *", next);
        Assert.Contains("row: Ange beskrivning\n", next);
        Assert.Contains("row: Bifoga bilder\n", next);

        app.Do("tap Välj ämne", "tap Bygglov", "tap Bifoga bilder", "tap AddIcon", "answer Välj befintlig", "tap Spara");
        foreach (var file in Directory.GetFiles(app.Cache))
            File.Delete(file);
        var partial = app.Do("tap Skicka");
        Assert.Contains("label: Din synpunkt skickades in men bilden kunde inte skickas in", partial);
        Assert.Contains("button: Försök igen", partial);

        app.Do("tap Avsluta", "tap Tyck till", "tap Välj typ av synpunkt", "tap Beröm", "tap Välj ämne", "tap Park");
        app.StopServer();
        Assert.Contains("label: Ett fel uppstod när din synpunkt skulle skickas in.", app.Do("tap Skicka"));
        app.StartServer();
        Assert.Contains("label: Tack!", app.Do("tap Försök igen"));
        Assert.Equal("Park", (string)RunningApp.LastIssue["CommonWord"]);
    }

    [Fact]
    public void Clear_EmptiesEveryRow_AndTurnsFeedbackOff()
    {
        using var app = new RunningApp();
        app.Do(ChooseKlotter);
        app.Do("tap Ange beskrivning", "type Skriv här... = Text", "tap Spara", "tap Återkoppling önskas");

        Assert.Contains("alert:  | Vill du rensa formuläret? | Rensa, Avbryt", app.Do("tap DeleteIcon"));
        var cleared = app.Do("answer Rensa");

        Assert.DoesNotContain("error:", cleared);
        Assert.Contains("row: Välj typ av synpunkt *\nrow: Välj ämne * [disabled]\nrow: Välj plats [disabled]\nrow: Ange beskrivning [disabled]\nrow: Bifoga bilder [disabled]\nswitch: Återkoppling önskas off [disabled]\nbutton: Skicka [disabled]", cleared);
    }
}
