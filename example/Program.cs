// Backs a file up to the program's own storage service and restores it, doing the caller's part:
// sign in, subscribe, show the user and the space, create a folder under BackupRoot, back the file
// up into it, list that folder from BrowserRoot and restore the file to a new path.
//   Example EMAIL PASSWORD FILE        (with BACKITUP_SERVER set)
using System;
using System.IO;
using System.Linq;
using System.Threading;
using BackItUp.OnlineService;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 3)
        {
            Console.Error.WriteLine("usage: Example EMAIL PASSWORD FILE");
            return 2;
        }
        var service = CloudServiceFactory.GetCloudService();
        // The handler is attached before Authorize runs, so a result raised at once is still
        // caught.
        var signedIn = Wait<CloudServiceEventArgs>(done => { service.Authorized += (s, e) => done(e); service.Authorize(args[0], args[1]); });
        // Subscribing runs only after a successful sign-in. A failed sign-in is passed on so the
        // check below reports its exception.
        var subscribed = signedIn.IsSucceeded ? Wait<CloudServiceEventArgs>(done => { service.ServiceSubscribed += (s, e) => done(e); service.SubscribeService(); }) : signedIn;
        if (!subscribed.IsSucceeded)
        {
            Console.Error.WriteLine("Sign-in failed: " + subscribed.Exception.Message);
            return 1;
        }
        var user = service.UserService;
        Console.WriteLine("User: {0} <{1}>, space: {2} of {3} bytes used", user.User.Displayname, user.User.Email,
            user.Subscription.UsedSpace, user.Subscription.TotalSpace);

        var now = DateTime.UtcNow;
        // The name carries the UTC time to the second, so two runs within the same second ask for
        // the same folder name.
        var folder = Wait<CloudServiceWithDataEventArgs<ICreateResult>>(done => service.BackupRoot.CreateChildAsync(
            new UploadFile { Name = "Backup " + now.ToString("yyyyMMdd-HHmmss"), IsDir = true, CreationTime = now, ModificationTime = now }, done)).Data.File;

        // The stream stays open until the upload below has finished, because the upload reads its
        // content from it.
        using (var content = File.OpenRead(args[2]))
        {
            var info = new FileInfo(args[2]);
            var created = Wait<CloudServiceWithDataEventArgs<ICreateResult>>(done => ((ICloudFolder)folder).CreateChildAsync(new UploadFile
            {
                Name = info.Name, Size = info.Length, OriginalStream = content,
                CreationTime = info.CreationTimeUtc, ModificationTime = info.LastWriteTimeUtc
            }, done)).Data;
            var uploaded = Wait<CloudServiceWithDataEventArgs<ICloudFile>>(done =>
            {
                created.File.FileUploaded += (s, e) => done(e);
                created.File.UploadFileAsync(created.CreateUploadParemeter(content));
            });
            Console.WriteLine("Backed up {0}: {1}", info.Name, uploaded.IsSucceeded ? "done" : uploaded.Exception.Message);
        }

        // The folder is fetched again by its id through BrowserRoot, and the result is cast to
        // ICloudFolder.
        var browsed = (ICloudFolder)Wait<CloudServiceWithDataEventArgs<ICloudFile>>(done => service.BrowserRoot.GetItemAsync(folder.CloudId, done)).Data;
        var children = Wait<CloudServiceWithDataEventArgs<ChildrenParameters>>(done => browsed.GetChildrenAsync(done)).Data.Children.ToList();
        Console.WriteLine("{0} holds: {1}", browsed.Name, string.Join(", ", children.Select(child => child.Name + " (" + child.Size + " bytes)")));

        var restorePath = args[2] + ".restored";
        // First throws InvalidOperationException when the folder holds nothing, for example after
        // a failed upload.
        var file = children.First();
        var restored = Wait<CloudServiceEventArgs>(done => { file.FileDownloaded += (s, e) => done(e); file.DownloadFileAsync(restorePath); });
        file.Close();
        Console.WriteLine("Restored to {0}: {1}", restorePath, restored.IsSucceeded ? "done" : restored.Exception.Message);
        return restored.IsSucceeded ? 0 : 1;
    }

    /// <summary>
    /// Blocks until start's callback has been called once. If it is never called, Wait never
    /// returns; a later call only overwrites result.
    /// </summary>
    static T Wait<T>(Action<Action<T>> start)
    {
        T result = default(T);
        var ready = new ManualResetEventSlim();
        start(value => { result = value; ready.Set(); });
        ready.Wait();
        return result;
    }
}
