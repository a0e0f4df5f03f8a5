using System;
using System.Collections.Generic;
using System.IO;
namespace EvvaRia.Browser.Setup;
internal static class InstallTransaction
{
    // Moves the present target and the rollback folder aside, moves staging into target and runs
    // validate. On failure the new target is removed and what was moved aside is moved back; on
    // success what was moved aside is deleted, and a deletion that fails does not fail the install.
    internal static void Activate(string staging, string target, string rollback, Action validate,
        Action<string> deleteDirectory, Action<string, Exception> cleanupFailed)
    {
        var retired = string.Equals(target, rollback, StringComparison.OrdinalIgnoreCase) ? new[] { target } : new[] { target, rollback };
        var movedAside = new List<(string Original, string Aside)>();
        var activated = false;
        try
        {
            foreach (var directory in retired)
            {
                if (!Directory.Exists(directory)) continue;
                var aside = directory + ".previous-" + Guid.NewGuid().ToString("N");
                Directory.Move(directory, aside);
                movedAside.Add((directory, aside));
            }
            Directory.Move(staging, target);
            activated = true;
            validate();
        }
        catch
        {
            if (activated) deleteDirectory(target);
            for (var i = movedAside.Count - 1; i >= 0; i--)
            {
                Directory.Move(movedAside[i].Aside, movedAside[i].Original);
            }
            throw;
        }
        foreach (var (_, aside) in movedAside)
        {
            try { deleteDirectory(aside); }
            catch (Exception ex) { cleanupFailed(aside, ex); }
        }
    }
}
