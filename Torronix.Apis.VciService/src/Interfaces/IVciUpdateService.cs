/*
 * Contract for package updates. It checks a serial number and variant against a package version,
 * downloads with int progress values, and installs on a device either as a progress stream or as a
 * task that yields success.
 */
using System;
using System.Threading.Tasks;
using Torronix.Apis.VciService.Model;

namespace Torronix.Apis.VciService.Interfaces
{
    public interface IVciUpdateService
    {
        UpdateInfo GetUpdateInfo(string token, string serialNumber, int deviceVariant, string packageVersion);
        IObservable<int> DownloadPackage(string token, string serialNumber, int deviceVariant);
        IObservable<VciUpdateService.InstallProgress> InstallPackage(string deviceIpAddress);
        Task<bool> InstallPackageTask(string deviceIpAddress);
    }
}
