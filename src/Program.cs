/*
 * Signs in to the cloud service from the console, then copies the user's account data, and that of
 * every group they belong to, into a local folder. Messages go to the console and, through UniLog
 * handlers, to AccountDump.log. The target folder comes from the first argument, else a prompt,
 * else the current folder. Returns -1 on failed login or any exception.
 */
using Elements.Core;
using SkyFrost.Base;

internal class Program
{
    /// <summary>
    /// Writing through UniLog as well as the console puts the message in AccountDump.log via the
    /// handlers Main attaches.
    /// </summary>
    internal static void Log(string msg)
    {
        Console.WriteLine(msg);
        UniLog.Log(msg);
    }

    static async Task<int> Main(string[] args)
    {
        using var logStream = File.Create("AccountDump.log");
        using var logWriter = new StreamWriter(logStream);

        // Attached before any cloud call so login and transfer output also reach the file.
        UniLog.OnLog += logWriter.WriteLine;
        UniLog.OnWarning += logWriter.WriteLine;
        UniLog.OnError += logWriter.WriteLine;

        var path = "";
        if (args.Length > 0)
            path = args[0];

        try
        {
            var cloud = new SkyFrostInterface(UID.Compute(), Guid.NewGuid().ToString(),
                SkyFrostConfig.DEFAULT_PRODUCTION.WithoutSignalR());

            if (!await cloud.InteractiveConsoleLogin(false))
            {
                Log("Failed to login!");
                return -1;
            }

            // Prompts only when no argument was given; a null ReadLine becomes empty and then
            // falls back to ".".
            if (string.IsNullOrEmpty(path))
            {
                Console.Write("Download path (leave empty for current folder): ");
                path = Console.ReadLine()?.Trim() ?? "";
            }

            if (string.IsNullOrEmpty(path))
                path = ".";

            // Resolve to absolute path
            if (!Path.IsPathRooted(path))
                path = Path.GetFullPath(path);

            Log("Downloading all personal data to:\n" + path);

            var source = new CloudAccountDataStore(cloud);
            // Data and Assets go into separate subfolders under the chosen path.
            var target = new LocalAccountDataStore(cloud.Platform, cloud.CurrentUserID,
                Path.Combine(path, "Data"), Path.Combine(path, "Assets"));

            var config = new AccountMigrationConfig();

            // Gather groups the user belongs to
            Log("Fetching groups...");
            // Must finish before CurrentUserMemberships is read below.
            await cloud.Groups.UpdateCurrentUserMemberships().ConfigureAwait(false);
            config.GroupsToMigrate = new HashSet<string>();
            foreach (var membership in cloud.Groups.CurrentUserMemberships)
            {
                Log($"\t{membership.GroupName} ({membership.GroupId})");
                // The set collapses any repeated group ID.
                config.GroupsToMigrate.Add(membership.GroupId);
            }

            var controller = new AccountTransferController(source, target, Guid.NewGuid().ToString(), config);
            controller.ProgressMessagePosted += (str) => Log(str);

            // CancellationToken.None means the transfer runs until it ends.
            if (await controller.Transfer(CancellationToken.None).ConfigureAwait(false))
                Log("DOWNLOAD COMPLETE!");
            else
                Log("DOWNLOAD FAILED!  Please check AccountDump.log");
        }
        catch (Exception ex)
        {
            UniLog.Error("EXCEPTION!\n" + ex, true);
            Log("DOWNLOAD FAILED! Please check AccountDump.log");
            return -1;
        }
        return 0;
    }
}
