/*
 * Stand-in for the PST library's store classes (the library is not served here). A store is one
 * JSON file of its own simple format, holding the store's name and password, and its folder tree
 * with every folder's messages and their attachments. It reads and writes no real Outlook PST.
 * A store is saved when it is disposed, if it is new or anything in it changed.
 */
using Aspose.Email.Mapi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Aspose.Email.Storage.Pst
{
    public enum FileFormatVersion
    {
        Unicode
    }

    public class PersonalStorage : IDisposable
    {
        private readonly string _path;
        private readonly string _savedJson;

        private PersonalStorage(string path, StoreInfo store, string savedJson)
        {
            _path = path;
            Store = store;
            _savedJson = savedJson;
        }

        public StoreInfo Store { get; }

        public FolderInfo RootFolder => Store.Root;

        /// <summary>
        /// Throws on a file that is missing or not in this stand-in's format.
        /// </summary>
        public static PersonalStorage FromFile(string path)
        {
            string json = File.ReadAllText(path);
            StoreInfo store = JsonSerializer.Deserialize<StoreInfo>(json);

            if (store?.Format != StoreInfo.FormatName || store.Root == null)
                throw new InvalidDataException("Not a PST store: " + path);

            return new PersonalStorage(path, store, json);
        }

        public static PersonalStorage Create(string path, FileFormatVersion version)
        {
            return new PersonalStorage(path, new StoreInfo(), null);
        }

        public MapiMessage ExtractMessage(MessageInfo info)
        {
            return info.Message.Clone();
        }

        public void Dispose()
        {
            string json = JsonSerializer.Serialize(Store);

            if (json != _savedJson)
                File.WriteAllText(_path, json);
        }
    }

    public class StoreInfo
    {
        internal const string FormatName = "PSTCompress stand-in store 1";

        [JsonInclude] internal string Format { get; private set; } = FormatName;
        [JsonInclude] internal string DisplayName { get; private set; } = "Personal Folders";
        [JsonInclude] internal string Password { get; private set; } = "";
        [JsonInclude] internal FolderInfo Root { get; private set; } = new FolderInfo();

        public bool IsPasswordProtected => !string.IsNullOrEmpty(Password);

        public bool IsPasswordValid(string password) => !IsPasswordProtected || password == Password;

        public void ChangeDisplayName(string displayName) => DisplayName = displayName;

        public void ChangePassword(string password) => Password = password ?? "";
    }

    public class FolderInfo
    {
        [JsonInclude] public string DisplayName { get; private set; } = "";
        [JsonInclude] public string ContainerClass { get; private set; } = "";
        [JsonInclude] internal List<MapiMessage> Messages { get; private set; } = new List<MapiMessage>();
        [JsonInclude] internal List<FolderInfo> Folders { get; private set; } = new List<FolderInfo>();

        public int ContentCount => Messages.Count;

        public void ChangeContainerClass(string containerClass) => ContainerClass = containerClass;

        /// <summary>
        /// Folder names match ignoring case; null when there is no such subfolder.
        /// </summary>
        public FolderInfo GetSubFolder(string name)
        {
            return Folders.FirstOrDefault(f => string.Equals(f.DisplayName, name, StringComparison.OrdinalIgnoreCase));
        }

        public List<FolderInfo> GetSubFolders() => Folders.ToList();

        public FolderInfo AddSubFolder(string name)
        {
            var folder = new FolderInfo { DisplayName = name };
            Folders.Add(folder);
            return folder;
        }

        public IEnumerable<MessageInfo> EnumerateMessages() => Messages.Select(m => new MessageInfo(m));

        /// <summary>
        /// Stores a copy, so later changes to the caller's message do not reach the store.
        /// </summary>
        public void AddMessage(MapiMessage message) => Messages.Add(message.Clone());
    }

    public class MessageInfo
    {
        internal MessageInfo(MapiMessage message) => Message = message;

        internal MapiMessage Message { get; }
    }
}
