/*
 * Tests that solution folders are created, written, saved as packages and reopened through
 * SolutionModel and SolutionFactory. NewSolution builds a minimal folder on disk: a workflow whose
 * Process has an SPSite URL and an empty form manifest. It then adds a Production profile and
 * calls Update, so the URL becomes a deployment variant. Tests that pack or expand run the cab
 * tools found through PATH, which the static constructor sets before any test runs. Each test
 * works in its own fresh temp paths and deletes them at its end.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Talberen.Solution;
using Xunit;

public class SolutionModelTests
{
    // The packing and expanding go to expand.exe and MAKECAB.EXE, which stubs/CabTools stands in for.
    static SolutionModelTests() => Environment.SetEnvironmentVariable("PATH", Path.GetFullPath(Path.Combine(SourceDir(), "../../stubs/CabTools")) + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
    /// <summary>
    /// CallerFilePath fills in this source file's path at compile time, so the tools folder
    /// resolves two levels above the test project's source folder, wherever the tests run from.
    /// </summary>
    static string SourceDir([CallerFilePath] string file = "") => Path.GetDirectoryName(file);

    // A solution folder with a workflow whose Process carries one site URL (a deployment variant).
    static SolutionModel NewSolution(string dir)
    {
        // Only the workflow and form folders are made; transaction, query and wsdl are just paths
        // handed to their models.
        Directory.CreateDirectory(Path.Combine(dir, "workflow"));
        Directory.CreateDirectory(Path.Combine(dir, "form"));
        File.WriteAllText(Path.Combine(dir, "workflow", "workflow.svp"), "<HomeNet><Process SPSite=\"http://localhost/dev\" /></HomeNet>");
        File.WriteAllText(Path.Combine(dir, "form", "manifest.xsf"), "<xsf:xDocumentClass xmlns:xsf=\"http://schemas.microsoft.com/office/infopath/2003/solutionDefinition\"><xsf:views /></xsf:xDocumentClass>");
        var model = new SolutionModel
        {
            SolutionDirectory = dir,
            Version = new SolutionVersion(1, 0, 0),
            Form = new FormModel(Path.Combine(dir, "form")),
            TransactionScripts = new TransactionScriptModel(Path.Combine(dir, "transaction")),
            QueryScripts = new QueryScriptModel(Path.Combine(dir, "query")),
            NameTemplates = new NameTemplateModel(),
            Webservices = new ThirdPartyWebserviceModel(Path.Combine(dir, "wsdl")),
        };
        model.CreateDeploymentProfile("Production", "");
        // Update reads the folder, turning the SPSite value into the solution's one deployment
        // variant.
        model.Update();
        return model;
    }

    static string TempDir() => Path.Combine(Path.GetTempPath(), "sol-" + Guid.NewGuid());

    [Fact]
    public void NewSolutionWritesItsFormAndReopens()
    {
        string dir = TempDir();
        // The overload taking a version, a directory and an empty Hashtable creates a new solution
        // with a default form view and a launchable workflow.
        ISolutionModel created = SolutionFactory.Create(new SolutionVersion(1, 0, 0), dir, new Hashtable());
        IFormViewModel view = created.GetForm().GetDefaultFormView();
        string layout = Path.Combine(created.GetSolutionFormPath(), view.GetDefaultLayout().InfoPathName);

        Assert.True(File.Exists(layout));
        Assert.Contains("<xsf:view name=\"(Initial)\"", File.ReadAllText(Path.Combine(created.GetSolutionFormPath(), "manifest.xsf")));
        Assert.True(File.Exists(created.GetLaunchableWorkflowPath()));

        // The directory-only overload opens the existing solution; the view id and the layout name
        // must survive the round trip.
        ISolutionModel reopened = SolutionFactory.Create(dir);

        Assert.Equal(view.Id, reopened.GetForm().GetDefaultFormView().Id);
        Assert.Equal(view.GetDefaultLayout().InfoPathName, reopened.GetForm().GetDefaultFormView().GetDefaultLayout().InfoPathName);
        Directory.Delete(dir, true);
    }

    [Fact]
    public void SolutionXmlLoadsBack()
    {
        string dir = TempDir();
        NewSolution(dir);

        // Reads back what NewSolution wrote: one profile, one variant with the dev URL as its
        // default, and one (Initial) view.
        ISolutionModel loaded = SolutionFactory.Create(dir);

        Assert.Equal("Production", loaded.GetDeploymentProfiles().Single().GetName());
        Assert.Equal("http://localhost/dev", loaded.GetDeploymentVariants().Single().GetDefaultValue());
        Assert.Equal("(Initial)", loaded.GetForm().GetViews().Single().GetName());
        Directory.Delete(dir, true);
    }

    [Fact]
    public void SavedPackageCarriesProfileValueAndExpandsBack()
    {
        string dir = TempDir(), expanded = TempDir(), cab = TempDir() + ".wssln";
        SolutionModel model = NewSolution(dir);
        IDeploymentProfile production = model.GetDeploymentProfiles().Single();
        // Loading the profile against the variants gives it an entry for the SPSite variant, which
        // GetEntry then finds.
        model.LoadDeploymentProfile(production.Id, model.GetDeploymentVariants());
        ((DeploymentProfileEntry)production.GetEntry(model.GetDeploymentVariants().Single())).Value = "http://localhost/prod";

        // Save applies the profile's values to the packed copy; Create with two paths expands the
        // cab into the first path and opens it.
        model.Save(production.Id, cab);
        ISolutionModel loaded = SolutionFactory.Create(expanded, cab);

        Assert.Contains("SPSite=\"http://localhost/prod\"", File.ReadAllText(Path.Combine(expanded, "workflow", "workflow.svp")));
        // The source folder still holds the dev URL, so only the package received the prod value.
        Assert.Contains("SPSite=\"http://localhost/dev\"", File.ReadAllText(Path.Combine(dir, "workflow", "workflow.svp")));
        Assert.Equal("Production", loaded.GetDeploymentProfiles().Single().GetName());
        Directory.Delete(dir, true); Directory.Delete(expanded, true); File.Delete(cab);
    }

    [Fact]
    public void InfoPathFilePacksTheFormFolder()
    {
        string dir = TempDir(), expanded = TempDir(), xsn = TempDir() + ".xsn";
        NewSolution(dir).CreateInfoPathFile(xsn);

        // The .xsn is a cab of the form folder, so expanding it puts manifest.xsf at its root.
        SolutionUtility.ExpandCab(expanded, xsn);

        Assert.True(File.Exists(Path.Combine(expanded, "manifest.xsf")));
        Directory.Delete(dir, true); Directory.Delete(expanded, true); File.Delete(xsn);
    }

    [Fact]
    public void AddingAScriptOfAnExistingNameKeepsTheStoredScript()
    {
        string dir = TempDir(), other = TempDir();
        SolutionModel model = NewSolution(dir);
        Directory.CreateDirectory(other);
        // NewSolution makes no transaction folder, so it is made here to hold the stored copy.
        Directory.CreateDirectory(Path.Combine(dir, "transaction"));
        File.WriteAllText(Path.Combine(dir, "Vendors.txr"), "first");
        File.WriteAllText(Path.Combine(other, "Vendors.txr"), "second");
        model.TransactionScripts.AddScript(Path.Combine(dir, "Vendors.txr"));

        // A second script with the same file name from another folder must fail, leaving the
        // stored copy, still "first", in place.
        Assert.ThrowsAny<Exception>(() => model.TransactionScripts.AddScript(Path.Combine(other, "Vendors.txr")));

        Assert.Equal("first", File.ReadAllText(Path.Combine(dir, "transaction", "Vendors.txr")));
        Directory.Delete(dir, true); Directory.Delete(other, true);
    }

    [Fact]
    public void SaveAfterASaveThatStoppedStillPacks()
    {
        string dir = TempDir(), cab = TempDir() + ".wssln";
        SolutionModel model = NewSolution(dir);
        // What a Save that stopped after copying leaves in the temp folder.
        Directory.CreateDirectory(Path.Combine(dir, "temp"));
        File.WriteAllText(Path.Combine(dir, "temp", "solution.xml"), "<SolutionModel />");

        // Save must still produce the package with the leftover temp folder and its solution.xml
        // present.
        model.Save(model.GetDeploymentProfiles().Single().Id, cab);

        Assert.True(File.Exists(cab));
        Directory.Delete(dir, true); File.Delete(cab);
    }

    [Fact]
    public void AVariantBackInTheSolutionHasOneProfileEntry()
    {
        string dir = TempDir();
        SolutionModel model = NewSolution(dir);
        var production = (DeploymentProfile)model.GetDeploymentProfiles().Single();
        model.LoadDeploymentProfile(production.Id, model.GetDeploymentVariants());
        // Loading with no variants drops the variant from view; the next load with it brings it
        // back.
        model.LoadDeploymentProfile(production.Id, new IDeploymentVariant[0]);

        model.LoadDeploymentProfile(production.Id, model.GetDeploymentVariants());

        // The profile must hold exactly one entry for the variant, marked Current, not a second
        // one.
        Assert.Equal(DeploymentProfileEntryDisposition.Current, production.GetEntries().Single().GetDisposition());
        Directory.Delete(dir, true);
    }
    [Fact]
    public void SavedPackageCarriesAParticipantArgumentFromAnUnquotedList()
    {
        string dir = TempDir(), expanded = TempDir(), cab = TempDir() + ".wssln";
        SolutionModel model = NewSolution(dir);
        // RoleResolutionArguments is an unquoted comma list, Site=dev,Group=Old.
        File.WriteAllText(Path.Combine(dir, "workflow", "workflow.svp"), "<HomeNet><Process><Participant Name=\"Checkers\" Role=\"\" User=\"\" RoleResolution=\"Users From Group\" RoleResolutionArguments=\"Site=dev,Group=Old\" /></Process></HomeNet>");
        // Names the Group argument of the Users From Group resolver as a variant source; after
        // Update, the only variant is that argument, which is why Single below finds one.
        model.SetParticipantResolverVariantNames("Users From Group|Group");
        model.Update();
        IDeploymentProfile production = model.GetDeploymentProfiles().Single();
        model.LoadDeploymentProfile(production.Id, model.GetDeploymentVariants());
        ((DeploymentProfileEntry)production.GetEntry(model.GetDeploymentVariants().Single())).Value = "New";

        model.Save(production.Id, cab);
        SolutionFactory.Create(expanded, cab);

        // Only the Group part of the list changes; Site=dev and the comma stay as they were.
        Assert.Contains("RoleResolutionArguments=\"Site=dev,Group=New\"", File.ReadAllText(Path.Combine(expanded, "workflow", "workflow.svp")));
        Directory.Delete(dir, true); Directory.Delete(expanded, true); File.Delete(cab);
    }
}
