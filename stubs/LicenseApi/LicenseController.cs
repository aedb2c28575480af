/*
 * Stand-in for the maker's licence library (not served here). It always refuses: the status is
 * Trial, every activation fails with a message saying so, and no key, file or setting changes
 * that. In trial a file may still be added to a run, so the program's own per-folder trial cap is
 * what limits it. GenerateCustomLicenceRequest writes a real request file for the support team.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LicenseApi
{
    public enum ToolVersion
    {
        Trial,
        Pro,
        Paid
    }

    public enum ModuleStatus
    {
        Active,
        AlmostExpired,
        Expired
    }

    public enum ItemStatus
    {
        ItemAdded,
        ItemNotExist
    }

    public enum PricingType
    {
        PriceModel1,
        PriceModel2,
        PriceModel3
    }

    public class SubscriptionRequestModel
    {
        public int ModuleIndex { get; set; }
        public string ModelName { get; set; }
        public PricingType pricingType { get; set; }
    }

    public class LicenseController
    {
        private const string RefusedMessage = "This build cannot activate a licence; it runs in trial mode.";

        private readonly int _toolId;
        private readonly string _toolName;

        public LicenseController(int toolId, string toolName)
        {
            _toolId = toolId;
            _toolName = toolName;
        }

        public ToolVersion GetLicenceStatus(int timeout) => ToolVersion.Trial;

        public ModuleStatus GetModuleStatus(int moduleId, string moduleName) => ModuleStatus.Expired;

        public ItemStatus GetItemStatusOnAddItem(int moduleId, string moduleName, string itemPath, ref string message) => ItemStatus.ItemAdded;

        public bool ActivateLicenseByKey(string key, int moduleId, ref string message)
        {
            message = RefusedMessage;
            return false;
        }

        public bool ActivateLicense(string licenseFilePath, ref string message)
        {
            message = RefusedMessage;
            return false;
        }

        /// <summary>
        /// Writes the tool, this machine's name and each requested module into a request file under
        /// the user's local application data folder, and returns its path.
        /// </summary>
        public string GenerateCustomLicenceRequest(List<SubscriptionRequestModel> requests)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), _toolName, "Requests");
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, $"LicenceRequest_{DateTime.Now:yyyyMMdd_HHmmss}.req");

            var lines = new List<string> { $"Tool: {_toolId} {_toolName}", $"Machine: {Environment.MachineName}" };
            lines.AddRange(requests.Select(r => $"Module: {r.ModuleIndex} {r.ModelName} {r.pricingType}"));
            File.WriteAllLines(path, lines);
            return path;
        }
    }
}
