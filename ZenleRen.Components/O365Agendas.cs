/*
 * Keeps a user's agendas as JSON files in the ZenleRen/Agendas folder of their drive, using the
 * Graph client. Setup finds or creates both folders, then fetches each child's download URL and
 * reads the file through the supplied HttpClient, deserializing it into Agendas. AddAsync,
 * UpdateAsync and DeleteAsync find files by the name Agenda.Name plus ".agenda". They write with
 * the same default System.Text.Json options that Setup reads with, and of the three only
 * UpdateAsync changes the in-memory list.
 */
using Microsoft.Graph;
using Microsoft.Graph.Models;
using ZenleRen365.Shared;
using ZenleRen.Components;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text;
using System.Net.Http;

namespace ZenleRen.Components
{
    /// <summary>
    /// Loads and saves a user's agendas as JSON files under a ZenleRen/Agendas drive folder,
    /// keeping the loaded copies in Agendas.
    /// </summary>
    public class O365Agendas
    {
        public List<Agenda> Agendas {get; set;}
        /// <summary>
        /// Becomes true only after Setup has read every file; if any call throws, it stays false.
        /// </summary>
        public bool loaded {get;set;}
        /// <summary>
        /// Counts every child of the Agendas folder, including items skipped for lacking a download
        /// URL, so it can exceed Agendas.Count.
        /// </summary>
        public int AgendaCount { get; set; }


        /// <summary>
        /// Root and Parent both hold the drive root; Root also serves as the not-found marker when
        /// searching for ZenleRen.
        /// </summary>
        DriveItem Root { get; set; }
        DriveItem Parent { get; set; }
        DriveItem zenleRenAgendasFolder { get; set; }

        private GraphServiceClient _graph { get; set; }


        /// <summary>
        /// Must run before the other methods, which rely on _graph and zenleRenAgendasFolder being
        /// set here.
        /// </summary>
        public async Task Setup(GraphServiceClient _Graph, HttpClient _http)
        {
            _graph = _Graph;
            List<DriveItem> MainRoot;
            Parent = await _graph.Drives["me"].Root
              .GetAsync();

            Root = Parent;


            MainRoot = (await _graph.Drives["me"].Items[Root.Id].Children
                .GetAsync()).Value;

            // Root is the fallback when no child is named ZenleRen, so a reference match with Root
            // below means the folder is missing.
            DriveItem zenleRenFolder = MainRoot.Where(a => a.Name == "ZenleRen").FirstOrDefault(Root);

            if (zenleRenFolder == Root)
            {
                // The rename conflict behavior makes Graph give the new folder a different name,
                // rather than failing, if a same-named item already exists.
                DriveItem newFolder = new DriveItem
                {
                    Name = "ZenleRen",
                    Folder = new Folder { },
                    AdditionalData = new Dictionary<string, object>()
                    {
                        {"@microsoft.graph.conflictBehavior", "rename" }
                    }
                };

                zenleRenFolder = await _graph.Drives["me"].Items[Root.Id].Children.PostAsync(newFolder);
            }

            MainRoot = (await _graph.Drives["me"].Items[zenleRenFolder.Id].Children.GetAsync()).Value;

            // Same pattern: zenleRenFolder stands in for "not found" when no Agendas child exists.
            zenleRenAgendasFolder = MainRoot.Where(a => a.Name == "Agendas").FirstOrDefault(zenleRenFolder);

            if (zenleRenAgendasFolder == zenleRenFolder)
            {
                DriveItem newFolder = new DriveItem
                {
                    Name = "Agendas",
                    Folder = new Folder { },
                    AdditionalData = new Dictionary<string, object>()
                    {
                        {"@microsoft.graph.conflictBehavior", "rename" }
                    }
                };

                zenleRenAgendasFolder = await _graph.Drives["me"].Items[zenleRenFolder.Id].Children.PostAsync(newFolder);
            }

            MainRoot = (await _graph.Drives["me"].Items[zenleRenAgendasFolder.Id].Children.GetAsync()).Value;


            AgendaCount = MainRoot.Count;

            Agendas = new List<Agenda>();
            foreach (var myFile in MainRoot)
            {
                // Each child is fetched again on its own, because the download URL is read from
                // that response's AdditionalData.
                var downloadDetails = await _graph.Drives["me"].Items[myFile.Id].GetAsync();
                object downloadValue = null;
                downloadDetails.AdditionalData?.TryGetValue("@microsoft.graph.downloadUrl", out downloadValue);
                // A subfolder, or any item without a download link, holds no agenda.
                if (downloadValue == null)
                {
                    continue;
                }

                // The file body is downloaded with the plain HttpClient, outside the Graph client.
                var agendaJson = await _http.GetStringAsync(downloadValue.ToString());


                // Default options need exact property-name matches; EditMode is never stored
                // because it carries JsonIgnore.
                Agenda myDbItem = JsonSerializer.Deserialize<Agenda>(agendaJson);
                Agendas.Add(myDbItem);
            }

            loaded = true;

        }

        /// <summary>
        /// Deletes every file named Name + ".agenda", for example "Weekly.agenda"; if nothing
        /// matches, nothing is deleted, and Agendas is left unchanged either way.
        /// </summary>
        public async Task DeleteAsync(Agenda agenda)
        {
            Console.WriteLine("attempting to delete");

            var MainRoot = (await _graph.Drives["me"].Items[zenleRenAgendasFolder.Id].Children.GetAsync()).Value;
            foreach (var myFile in MainRoot)
            {
                if (myFile.Name == agenda.Name + ".agenda")
                {
                    await _graph.Drives["me"].Items[myFile.Id].DeleteAsync();
                }
            }
        }

        public async Task AddAsync(Agenda agenda)
        {
            Console.WriteLine("Attempting to Write");

            string JsonString = JsonSerializer.Serialize(agenda);
            string FileName = agenda.Name + ".agenda";

            // The stream stays open until PutAsync completes, since the upload reads from it.
            using (var mystream = new MemoryStream(Encoding.UTF8.GetBytes(JsonString)))
            {
                var newDriveItem = new DriveItem
                {
                    Name = FileName,
                    File = new FileObject()
                };

                // The file is created empty first, and a second request then uploads its content
                // by the new item's id; Agendas is not changed.
                var createItem = await _graph.Drives["me"].Items[zenleRenAgendasFolder.Id]
                  .Children
                  .PostAsync(newDriveItem);

                await _graph.Drives["me"].Items[createItem.Id].Content.PutAsync(mystream);
            }
        }

        /// <summary>
        /// Overwrites the content of each file whose name matches; if none matches, nothing is
        /// written, but the list below is still changed.
        /// </summary>
        public async Task UpdateAsync(Agenda agenda)
        {

            var MainRoot = (await _graph.Drives["me"].Items[zenleRenAgendasFolder.Id].Children.GetAsync()).Value;
            foreach (var myFile in MainRoot)
            {
                if (myFile.Name == agenda.Name + ".agenda")
                {
                    string JsonString = JsonSerializer.Serialize(agenda);


                    using (var mystream = new MemoryStream(Encoding.UTF8.GetBytes(JsonString)))
                    {
                        Console.WriteLine("Updating Agenda");
                        await _graph.Drives["me"].Items[myFile.Id].Content.PutAsync(mystream);
                    }
                }
            }

            // Agenda does not override Equals, so Remove matches by reference. The same instance
            // moves to the end of the list, while a different instance with the same name is only
            // appended.
            Agendas.Remove(agenda);
            Agendas.Add(agenda);

        }


    }
}
