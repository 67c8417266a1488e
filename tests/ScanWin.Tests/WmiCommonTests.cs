using System;
using System.IO;
using System.Linq;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Common.WMI.Common;
using WELVAVEX.Common.WMI.Common.Enums;
using Xunit;

namespace ScanWin.Tests
{
    public class WmiCommonTests
    {
        private static readonly string Packages = Path.Combine(AppContext.BaseDirectory, "Data", "Packages");

        [Fact]
        public void RegistryPackageFile_LoadedByName_ConvertsWithLocaleSubstitution()
        {
            var manager = new RegistryPackageManager();

            Assert.True(manager.LoadRegistryPackageFile(new[] { Path.Combine(Packages, "Registry") }, true));
            var regs = manager.RegistryPackages.AsRegsToFind();

            var acad = regs.Keys.Where(x => x.Package == "AutoCAD 2024").ToList();
            Assert.Equal(WELVAVEX.Common.WMI.Common.ExtensionMethods.Locales.Length, acad.Count);
            Assert.Contains(acad, x => x.SubKey == @"SOFTWARE\Autodesk\AutoCAD\R24.3\ACAD-7101:40C");
            Assert.All(acad, x => Assert.True(x.RegHive == RegHive.HKEY_LOCAL_MACHINE && x.Mandatory && !x.SubKey.Contains("{locale}")));
            Assert.Equal(new[] { "SerialNumber", "ADSKFLEX_LICENSE_FILE" }, acad[0].Properties.Select(x => x.Name));
            Assert.Equal("Serial", acad[0].Properties[0].ResultName);
            Assert.Equal(RegDecode.AutodeskNetworkType, acad[0].Properties[1].DecodeMethod);
            Assert.Equal(PackageProcess.PITLookup, manager.RegistryPackages.Publishers[0].Packages[0].Process);
            var flexera = Assert.Single(regs.Keys, x => x.Publisher == "Flexera");
            Assert.Equal(RegHive.HKEY_USERS, flexera.RegHive);
            Assert.Equal(@".DEFAULT\Software\FLEXlm License Manager", flexera.SubKey);
        }

        [Fact]
        public void FilePackageFiles_MergedByPublisher_ConvertToFilesProcessesAndCopies()
        {
            var manager = new FilePackageManager();

            Assert.True(manager.LoadFilePackageFile(new[] { Path.Combine(Packages, "FilesHelper.xml"), Path.Combine(Packages, "FilesLgs.xml") }, true));
            var publisher = Assert.Single(manager.FilePackages.Publishers);
            Assert.Equal(2, publisher.Packages.Count);

            var files = manager.FilePackages.AsWmiFilesToFind().Files;
            Assert.Equal(2, files.Count);
            Assert.Equal(@"C:\Windows\Temp\ScanWin\licences.json", files[0].FullPath());
            Assert.True(files[0].Mandatory && files[0].Delete && files[0].Collect);
            Assert.Equal(FileDecode.AutodeskInstallerHelper, files[0].Decode);
            Assert.Equal("LGS Licence Files", files[1].Description);
            Assert.Equal(FileDecode.AutodeskLGS, files[1].Decode);
            Assert.True(files[1].Recurse);
            Assert.Equal(1, files[1].RecurseDepth);

            var process = Assert.Single(manager.FilePackages.AsWmiProcesses().Processes);
            Assert.Equal(@"cmd /c C:\Windows\Temp\ScanWin\adskhelper.cmd", process.Script);
            Assert.Equal(5000, process.WaitMs);
            var copy = Assert.Single(manager.FilePackages.AsWmiFilesToCopy().Files);
            Assert.Equal(AssemblyHelper.GetExecutingAssemblyPath(), copy.SourceFolder);
            Assert.Equal(@"C:\Windows\Temp\ScanWin\", copy.DestinationFolder);
            Assert.True(copy.Overwrite && copy.CleanUp);
        }

        [Fact]
        public void PackageFiles_MissingOrBroken_AreReportedAndSkipped()
        {
            var manager = new RegistryPackageManager();
            var files = new[] { Path.Combine(Packages, "Broken.xml"), Path.Combine(Packages, "Registry.xml") };

            Assert.False(manager.LoadRegistryPackageFile(files, false));
            Assert.Equal(2, manager.RegistryPackages.Publishers.Count);
            Assert.Throws<InvalidDataException>(() => new RegistryPackageManager().LoadRegistryPackageFile(files, true));
            Assert.Throws<FileNotFoundException>(() => new RegistryPackageManager().LoadRegistryPackageFile(new[] { "NoSuchPackage" }, true));
        }

        [Fact]
        public void WmiFiles_MandatoryChecks_NameFoundAndMissingFiles()
        {
            var toFind = new WmiFilesToFind();
            toFind.Add("Autodesk", "LGS", "C:", @"\ProgramData\Autodesk\", "LGS", "data", true, false, FileDecode.None, false, false, 0, true);
            toFind.Add("Autodesk", "PIT", "C:", @"\ProgramData\Autodesk\", "ProductInformation", "pit", true, false, FileDecode.None, false, false, 0, true);
            toFind.Add("Autodesk", "Optional", "C:", @"\Temp\", "x", "txt", true, false, FileDecode.None);
            var found = new WmiFiles();
            found.Add(toFind.Files[0].Id, "Autodesk", "LGS", @"C:\ProgramData\Autodesk\LGS.data", true, false, FileDecode.None);
            found.Add(toFind.Files[2].Id, "Autodesk", "Optional", @"C:\Temp\x.txt", true, false, FileDecode.None);

            Assert.False(found.FoundAllMandatoryFiles(toFind));
            Assert.Equal(toFind.Files[0].Id, Assert.Single(found.FoundMandatoryFiles(toFind)).Id);
            Assert.Same(toFind.Files[1], Assert.Single(found.NotFoundMandatoryFiles(toFind)));
            found.Add(toFind.Files[1].Id, "Autodesk", "PIT", @"C:\ProgramData\Autodesk\ProductInformation.pit", true, false, FileDecode.None);
            Assert.True(found.FoundAllMandatoryFiles(toFind));
        }
    }
}
