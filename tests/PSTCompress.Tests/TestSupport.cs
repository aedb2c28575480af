using System.Reflection;
using System.Runtime.CompilerServices;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using PSTCompress.Models;
using PSTCompress.ViewModels;

namespace PSTCompress.Tests;

/// <summary>
/// WPF cannot start here, so private rules are reached by reflection, and a CompressViewModel is
/// made by running its own constructor on an uninitialised object: every option is stored as in
/// the program, and only the constructor's last step, filling the grid through the WPF
/// dispatcher, fails (no WPF at run time).
/// </summary>
static class TestSupport
{
    public static string NewFolder() => Directory.CreateTempSubdirectory("pstcompress-test").FullName;

    /// <summary>Writes a stand-in store with the given folders ("Inbox\Sub") and messages.</summary>
    public static string WriteStore(string folder, string name, params (string Path, MapiMessage[] Messages)[] folders)
    {
        string path = Path.Combine(folder, name);
        using var store = PersonalStorage.Create(path, FileFormatVersion.Unicode);
        foreach (var (folderPath, messages) in folders)
        {
            var current = store.RootFolder;
            foreach (var part in folderPath.Split('\\'))
                current = current.GetSubFolder(part) ?? current.AddSubFolder(part);
            foreach (var message in messages)
                current.AddMessage(message);
        }
        return path;
    }

    public static MapiMessage[] Mails(int count) =>
        Enumerable.Range(1, count).Select(i => new MapiMessage { Subject = "Mail " + i }).ToArray();

    public static PstFile PstFileOf(string path) => new PstFile { Path = path, FileName = Path.GetFileName(path), IsSelected = true };

    public static CompressViewModel Compress(Dictionary<string, object> options = null)
    {
        var constructor = typeof(CompressViewModel).GetConstructors().Single();
        var parameters = constructor.GetParameters();
        var defaults = new Dictionary<string, object>
        {
            ["selectedFiles"] = new List<PstFile>(),
            ["nodes"] = new System.Collections.ObjectModel.ObservableCollection<SourceNode>(),
            ["destinationPath"] = NewFolder(),
            ["fileSizeUnit"] = "MB",
            ["fileTypes"] = "",
        };
        foreach (var option in options ?? new Dictionary<string, object>())
            defaults[option.Key] = option.Value;

        object[] args = parameters
            .Select(p => defaults.TryGetValue(p.Name, out var value) ? value : p.ParameterType == typeof(bool) ? false : p.ParameterType == typeof(double) ? 0.0 : null)
            .ToArray();
        var viewModel = (CompressViewModel)RuntimeHelpers.GetUninitializedObject(typeof(CompressViewModel));
        try
        {
            constructor.Invoke(viewModel, args);
        }
        catch (TargetInvocationException)
        {
        }
        return viewModel;
    }

    public static T Call<T>(object target, string method, params object[] args) =>
        (T)Call(target, method, args);

    public static object Call(object target, string method, params object[] args)
    {
        try
        {
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }
        catch (TargetInvocationException ex)
        {
            throw ex.InnerException;
        }
    }
}
