/*
 * Browses the signed-in user's OneDrive through Microsoft Graph and uploads picked files into
 * whichever folder is being shown. On first load it finds or creates a "zenleRen365" folder under
 * the drive root, then a folder named after the meeting's iCalUId inside it, and makes sure three
 * localized subfolders exist there. It hands that meeting folder to the caller and to the shared
 * meeting object. Parent always names the folder whose children sit in files: GetChildren moves
 * down, GoUp moves up, and LoadFiles uploads into Parent. isLoading and isUploading bracket these
 * steps, with StateHasChanged calls so the page redraws while Graph calls are pending.
 */
using ZenleRen365.Shared;
using Microsoft.Graph.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Graph.Drives.Item.Items.Item.CreateUploadSession;
using Microsoft.Graph.Drives.Item.Items.Item;
using Microsoft.Graph.Drives.Item.Items.Item.Children;
using Microsoft.Graph.Drives.Item.Root;
using Microsoft.Graph;
using Radzen.Blazor;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using System.IO;

namespace ZenleRen.Components.Files
{
    public partial class FileExplorer
    {
        [Inject] private ILogger<FileExplorer> _SysLogger { get; set; }

        [Inject] private Radzen.NotificationService _notifyService { get; set; }

        [Inject] private ZenleRenUser thisUser { get; set; }

        [Inject] private ActivityLogService _logger { get; set; }

        [Inject] private IStringLocalizer<zenleRen365Strings> Loc { get; set; }

        [Inject] private IJSRuntime JSRuntime { get; set; }

        [Inject] private NavigationManager _navman { get; set; }

        /// <summary>
        /// Shared meeting state; it receives the meeting folder's Id once that folder is found or
        /// created.
        /// </summary>
        [Inject] private IMeeting runningMeeting { get; set; }

        /// <summary>
        /// Holds the current selection only; LoadFiles clears it before each new pick.
        /// </summary>
        private List<IBrowserFile> loadedFiles = new();
        /// <summary>
        /// The limit passed to GetMultipleFiles; picking a fourth file rejects the whole selection.
        /// </summary>
        private int maxAllowedFiles = 3;
        private long totalfilesize { get; set; } = 100;
        /// <summary>
        /// The children of Parent as last listed; every navigation or successful upload replaces it
        /// with a fresh Graph listing.
        /// </summary>
        private IEnumerable<DriveItem> files { get; set; } = new List<DriveItem>();

        private bool Expanded { get; set; } = true;

        /// <summary>
        /// Every Graph call in this class is guarded by a null check on this client, so without it
        /// no folder is read or created.
        /// </summary>
        [Parameter]
        public GraphServiceClient GraphService { get; set; }

        [Parameter] public Event Meeting { get; set; }

        [Parameter]
        public EventCallback<DriveItem> MeetingFolderFound { get; set; }

        RadzenDataList<DriveItem> myExplorer;

        private Drive myDrive { get; set; }
        private bool isLoading = false;
        /// <summary>
        /// Bytes sent so far in the current upload, set from the progress callback.
        /// </summary>
        private long uploaded { get; set; }
        private bool isUploading { get; set; }
        /// <summary>
        /// Set true only when initialization reaches its end, after the meeting folder and its
        /// subfolders are listed.
        /// </summary>
        private bool ready { get; set; }

        /// <summary>
        /// The folder currently listed; uploads go into it, and GoUp replaces it with the parent of
        /// a given item.
        /// </summary>
        private DriveItem Parent { get; set; }

        /// <summary>
        /// Starts as the drive root, then becomes the app folder, and finally the meeting folder.
        /// </summary>
        private DriveItem Root { get; set; }

        protected override async Task OnInitializedAsync()
        {
            if (GraphService != null)
            {
                //Get Drive and Root Folder (User)
                myDrive = await GraphService.Drives["me"].GetAsync();
                // Parent starts at the drive root so that its children can be searched for the app
                // folder.
                Parent = await GraphService.Drives["me"].Root.GetAsync();
                Root = Parent!;
                //Get RootFolder Children
                var rList = await GraphService.Drives["me"].Items[Parent!.Id].Children.GetAsync();
                files = rList!.Value!;
            }

            //Make sure we are in the right (zenleRen365) Folder
            var appFolder = new DriveItem();
            if (files != null)
            {
                // Root doubles as the "not found" marker: FirstOrDefault(Root) returns Root itself
                // when no child is named "zenleRen365", and that reference is compared on the next
                // test.
                appFolder = files!.Where(a => a.Name == "zenleRen365").FirstOrDefault(Root)!;
            }

            if (appFolder == Root)
            {
                //Create the Folder in the Correct Root
                var newAppFolder = new DriveItem()
                {
                    Name = "zenleRen365",
                    Folder = new Folder(),
                    AdditionalData = new Dictionary<string, object>()
                    {
                        {"@microsoft.graph.conflictBehavior","fail" }
                    }
                };
                if (GraphService != null)
                {
                    // conflictBehavior "fail" makes Graph refuse to create a second folder if one
                    // with this name appeared after the listing, instead of renaming it.
                    appFolder = await GraphService.Drives["me"].Items[Root.Id].Children.PostAsync(newAppFolder);
                    Agenda agenda = new Agenda() { Name = $"{Loc["StandardMeeting"]}", isTemplate = true };
                    agenda.Items.Add(new AgendaItem
                    {
                        Title = $"{Loc["CallToOrder"]}",
                        Description = $"{Loc["CallDetails"]}",
                        Percentage = 5
                    });
                }
            }

            //Make sure we are in the right folder
            Root = appFolder;

            if (GraphService != null && Root != null)
            {
                // The app folder's children are listed so that the meeting folder can be looked up
                // by name.
                var rList = await GraphService.Drives["me"].Items[Root!.Id].Children.GetAsync();
                files = rList!.Value!;
            }
            //Create this meeting folder if needed
            string MeetingTitle = "";
            if (Meeting != null) MeetingTitle = Meeting.ICalUId!;
            DriveItem? meetingFolder = null;
            if (files != null && Root != null)
            {
                // The same sentinel test is used here: a result equal to Root means no child
                // carries the meeting's iCalUId as its name.
                meetingFolder = files!.Where(a => a.Name == MeetingTitle).FirstOrDefault(Root)!;

                if (meetingFolder == Root)
                {
                    var mFolder = new DriveItem()
                    {
                        Name = MeetingTitle,
                        Folder = new Folder(),
                        AdditionalData = new Dictionary<string, object>()
                            {
                                {"@microsoft.graph.conflictBehavior","rename" }
                            }
                    };
                    if (GraphService != null)
                    {
                        // With "rename", Graph creates the folder under a new name if the name is
                        // already taken, rather than failing the call.
                        meetingFolder = await GraphService.Drives["me"].Items[Root.Id].Children.PostAsync(mFolder);
                    }
                }

            }
            // Without a graph client no meeting folder is found or made, so the card stays as it is.
            if (meetingFolder == null)
            {
                return;
            }
            //add folder ID to the meeting
            runningMeeting.MeetingFolderId = meetingFolder!.Id!;
            //notify caller of the meeting folder
            await MeetingFolderFound.InvokeAsync(meetingFolder);
            //change directories to the Meeting Folder
            Root = meetingFolder;
            // From here on both the top of the tree and the listed folder are the meeting folder,
            // so uploads land there by default.
            Parent = meetingFolder;
            //Get Folder Contents
            if (GraphService != null)
            {
                // This listing of the meeting folder is what the three subfolder checks below
                // search.
                var rList = await GraphService.Drives["me"].Items[Root!.Id].Children.GetAsync();
                files = rList!.Value!;
            }

            //make sure we have "Meeting Notes", "Documents" and "Correspondence" folders
            if (files != null)
            {
                // Subfolder names come from the localizer, so the lookup and the creation use the
                // same text for the current culture.
                if (files!.Where(a => a.Name == $"{Loc["MeetingNotes"]}").FirstOrDefault(Root) == Root)
                {
                    var mFolder = new DriveItem()
                    {
                        Name = $"{Loc["MeetingNotes"]}",
                        Folder = new Folder(),
                        AdditionalData = new Dictionary<string, object>()
                            {
                                {"@microsoft.graph.conflictBehavior","rename" }
                            }
                    };
                    if (GraphService != null)
                    {
                        await GraphService.Drives["me"].Items[Root.Id].Children.PostAsync(mFolder);
                    }
                }
                if (files!.Where(a => a.Name == $"{Loc["Documents"]}").FirstOrDefault(Root) == Root)
                {
                    var mFolder = new DriveItem()
                    {
                        Name = $"{Loc["Documents"]}",
                        Folder = new Folder(),
                        AdditionalData = new Dictionary<string, object>()
                            {
                                {"@microsoft.graph.conflictBehavior","rename" }
                            }
                    };
                    if (GraphService != null)
                    {
                        await GraphService.Drives["me"].Items[Root.Id].Children.PostAsync(mFolder);
                    }
                }
                // Logs the localized name about to be checked, even when the folder already exists
                // and nothing is created.
                _SysLogger.LogDebug($"Creating Corresponenda with title {Loc["Correspondence"]}");
                if (files!.Where(a => a.Name == $"{Loc["Correspondence"]}").FirstOrDefault(Root) == Root)
                {
                    var mFolder = new DriveItem()
                    {
                        Name = $"{Loc["Correspondence"]}",
                        Folder = new Folder(),
                        AdditionalData = new Dictionary<string, object>()
                            {
                                {"@microsoft.graph.conflictBehavior","rename" }
                            }
                    };
                    if (GraphService != null)
                    {
                        await GraphService.Drives["me"].Items[Root.Id].Children.PostAsync(mFolder);
                    }
                }
            }

            //Update folders once it exists
            if (GraphService != null)
            {
                // The meeting folder is listed again so that any subfolders just created appear in
                // files.
                var rList = await GraphService.Drives["me"].Items[Root!.Id].Children.GetAsync();
                files = rList!.Value!;
            }

            ready = true;
        }

        protected async Task GetChildren(DriveItem thisParent)
        {
            // The flag is raised and a render forced before the first await, so the loading state
            // shows while Graph answers.
            isLoading = true;
            StateHasChanged();
            _SysLogger.LogDebug("GetChildren Clicked");
            Parent = thisParent;
            if (GraphService != null)
            {
                // The clicked folder becomes Parent before its children are fetched, so later
                // uploads target it.
                var rList = await GraphService.Drives["me"].Items[Parent!.Id!].Children.GetAsync();
                files = rList!.Value!;
            }
            if (files != null)
            {
                _SysLogger.LogDebug($"Found {files.Count()} items in {thisParent.Name}");
            }
            // The data list reference is only assigned once the component has rendered, hence the
            // check.
            if (myExplorer != null) await myExplorer.Reload();
            isLoading = false;
            StateHasChanged();
        }

        protected async Task GoUp(DriveItem thisItem)
        {
            isLoading = true;
            StateHasChanged();
            // ParentReference holds the Id of the folder containing thisItem; that folder is
            // fetched whole, then its children are listed.
            var parentLink = thisItem.ParentReference!;
            if (GraphService != null)
            {
                Parent = await GraphService.Drives["me"].Items[parentLink!.Id].GetAsync();

                var rList = await GraphService.Drives["me"].Items[Parent!.Id].Children.GetAsync();
                files = rList!.Value!;
            }

            if (myExplorer != null) await myExplorer.Reload();
            StateHasChanged();
            isLoading = false;
        }

        /// <summary>
        /// Uploads each picked file into Parent. The file is read fully into memory, an upload
        /// session is opened at Parent plus the file name, and the file is sent in slices. A file
        /// that cannot be opened stops the loop, but files already sent stay uploaded.
        /// </summary>
        private async Task LoadFiles(InputFileChangeEventArgs e)
        {
            isUploading = true;
            isLoading = true;
            StateHasChanged();
            loadedFiles.Clear();

            // GetMultipleFiles throws when more than maxAllowedFiles (3) are picked, before any
            // file is added; nothing is uploaded then.
            try
            {
                foreach (var file in e.GetMultipleFiles(maxAllowedFiles))
                {
                    loadedFiles.Add(file);
                }
            }
            catch (InvalidOperationException cause)
            {
                NotifyUploadFailed(cause.Message);
                isUploading = false;
                isLoading = false;
                return;
            }

            foreach (var thisFile in loadedFiles)
            {
                Stream stream;
                try
                {
                    // The argument is the largest stream size allowed, 512,000,000 bytes; a bigger
                    // file makes reading fail, which the catch turns into the size message.
                    stream = thisFile.OpenReadStream(512000000);
                }
                catch
                {
                    NotifyUploadFailed($"{Loc["FilesMustBeLess"]}");
                    isUploading = false;
                    isLoading = false;
                    return;
                }

                // The browser stream is copied into a memory buffer, so its Length is known for
                // the progress figures and the upload reads from local memory.
                using var streamReader = new MemoryStream();
                using (stream)
                {
                    await stream.CopyToAsync(streamReader);
                }
                using (var filestream = streamReader)
                {

                    // conflictBehavior "replace" overwrites a file of the same name in Parent
                    // instead of failing or renaming.
                    var requestBody = new CreateUploadSessionPostRequestBody
                    {
                        Item = new DriveItemUploadableProperties
                        {
                            AdditionalData = new Dictionary<string, object>
                                {
                                    { "@microsoft.graph.conflictBehavior", "replace" }
                                },
                        },
                    };
                    if (GraphService != null && Parent != null)
                    {
                        var uploadSession = await GraphService.Drives["me"].Items[Parent!.Id]
                        .ItemWithPath(thisFile.Name).CreateUploadSession
                        .PostAsync(requestBody);

                        // Slices are 327,680 bytes (320 × 1024); a file of 1,000,000 bytes is sent
                        // as three full slices and one final slice of 16,960 bytes.
                        int maxSliceSize = 320 * 1024;
                        var fileUploadTask =
                        new LargeFileUploadTask<DriveItem>(uploadSession, filestream, maxSliceSize, GraphService.RequestAdapter);
                        // Each report gives the bytes sent so far. For example, after two slices
                        // of that 1,000,000-byte file, uploaded is 655,360 and totalfilesize is
                        // 1,000,000.
                        IProgress<long> progress = new Progress<long>(prog =>
                        {
                            _SysLogger.LogDebug($"Uploaded {prog} bytes of {filestream.Length} bytes");
                            uploaded = prog;
                            totalfilesize = filestream.Length;
                            StateHasChanged();
                        });

                        try
                        {
                            var uploadResult = await fileUploadTask.UploadAsync(progress);

                            if (uploadResult.UploadSucceeded)
                            {
                                _SysLogger.LogDebug("Upload Complete");
                                // Parent is listed again after a successful upload so that the new
                                // file appears.
                                var rootItem = await GraphService.Drives["me"].Items[Parent!.Id].Children.GetAsync();
                                files = rootItem!.Value!;
                            }
                            else
                            {
                                _SysLogger.LogDebug("Upload Failed");
                                // An unsuccessful result reports the file name, while a thrown
                                // ServiceException reports its message; either way the loop goes
                                // on to the next file.
                                NotifyUploadFailed(thisFile.Name);
                            }
                        }
                        catch (ServiceException cause)
                        {
                            _SysLogger.LogDebug("Error Uploading: " + cause.ToString());
                            NotifyUploadFailed(cause.Message);
                        }
                    }
                }
            }

            // These flags are cleared only after every file has been tried; the early returns
            // above clear them separately.
            isLoading = false;
            isUploading = false;
        }

        /// <summary>
        /// Shows an upload error for three seconds, with the failed file or the cause as its detail.
        /// </summary>
        private void NotifyUploadFailed(string detail)
        {
            _notifyService.Notify(new Radzen.NotificationMessage { Severity = Radzen.NotificationSeverity.Error, Summary = $"{Loc["UploadFailed"]}", Detail = detail, Duration = 3000 });
        }

        private void ExpandedClicked()
        {
            // Toggles the panel between open and collapsed.
            Expanded = !Expanded;
        }

        private async void OneDriveNav()
        {
            if (Root != null)
            {
                // Opens the meeting folder (Root after init) in a new browser tab through
                // window.open, whose result (the new window) is not asked for.
                await JSRuntime.InvokeVoidAsync("open", new object[] { Root.WebUrl! ,"_blank"});
            }
        }
    }
}
