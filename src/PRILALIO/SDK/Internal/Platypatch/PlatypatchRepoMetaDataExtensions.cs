/*
 * Estimates the bytes needed to go from the installed version to a target version, using the
 * repository metadata. It checks that both versions exist and finds the target's patch, keyed by
 * the installed version. It then adds the patch's packed and unpacked sizes, the change in the
 * complete size and the change in dependency sizes.
 */
using PRILALIO.SDK.Contracts.Exceptions;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Internal.Platypatch.Models;
using System.Linq;

namespace PRILALIO.SDK.Internal.Platypatch
{
    internal static class PlatypatchRepoMetaDataExtensions
    {
        /// <summary>
        /// The default "-1" stands for no installed version: it passes validation without being a
        /// version key, the current size counts as zero, and the target's Patches must still
        /// contain a "-1" key.
        /// </summary>
        public static long CalculateSizeOfPatch(this RepoMetaData repoMetaData, string versionToInstall, string currentInstalledVersion = "-1", FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            Version versionToInstallInstance = null;
            Version currentVersionInstance = null;
            if(versionToInstall != null && repoMetaData.Content.Versions.ContainsKey(versionToInstall))
            {
                 versionToInstallInstance = repoMetaData.Content.Versions[versionToInstall];
            }

            if(currentInstalledVersion != null && repoMetaData.Content.Versions.ContainsKey(currentInstalledVersion))
            {
                currentVersionInstance = repoMetaData.Content.Versions[currentInstalledVersion]; 
            }
       
            // A null currentInstalledVersion also throws here, because it leaves
            // currentVersionInstance null and is not equal to "-1".
            if((currentVersionInstance == null && currentInstalledVersion != "-1") || versionToInstallInstance == null)
            {
                throw new PlatypatchException("Supplied version/s not valid, currentInstalledVersion: " + currentInstalledVersion + " | versionToInstall: "+ versionToInstall);
            }

            Patch patchToInstall = null;
            if(versionToInstallInstance.Patches.ContainsKey(currentInstalledVersion))
            {
                 patchToInstall = versionToInstallInstance.Patches[currentInstalledVersion];
            }

            if(patchToInstall == null)
            {
                throw new PlatypatchException("Patch to install was null, versionToInstall: " + versionToInstall);
            }

            var sizeOfPatch = patchToInstall.SizePacked + patchToInstall.SizeUnpacked;

            // This can be negative: a target of 800 against a current size of 1000 gives -200,
            // which lowers the total.
            var sizeOfDeltaFiles = versionToInstallInstance.CompleteSize - (currentVersionInstance?.CompleteSize ?? 0);

            // A null Dependencies list counts as 0, but every listed dependency must have a
            // non-null Exe.
            var sizeOfDependenciesToInstall = versionToInstallInstance.Dependencies?.Sum(d => d.Exe.DependencySize) ?? 0;
            
            var sizeOfDependenciesAlreadyInstalled = currentVersionInstance?.Dependencies?.Sum(d => d.Exe.DependencySize) ?? 0;

            var sizeOfDependenciesDelta = sizeOfDependenciesToInstall - sizeOfDependenciesAlreadyInstalled;

            // For example, packed 100 plus unpacked 300 gives 400, the complete size 5000 - 4000
            // gives 1000, and dependencies 50 - 20 give 30, for a total of 1430.
            return sizeOfPatch + sizeOfDeltaFiles + sizeOfDependenciesDelta;
        }
    }
}
