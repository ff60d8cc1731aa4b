/*
 * Adds a shell context-menu entry for files and folders that asks a local service, through a JSON
 * request, whether it is alive and which drives it maps, then offers up to three actions under one
 * submenu. CreateMenu fetches the detection result once and hands it to the click handlers through
 * closures, so each action works from the mapping list seen when the menu opened. Opening in
 * SharePoint uses the selected path's drive letter to find a mapping and either launches a built
 * URL or asks the service for a preview URL. Tucking away moves several selected items into a
 * newly created sibling folder, and cloudifying asks the service to move one unmapped item onto
 * the OneDrive mapping's drive.
 */
using LANLALOR.CDM.Models;
using LANLALOR.CDM.Models.RPC;
using LANLALOR.CDM.ShellExtension.Properties;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharpShell.Attributes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DriveType = LANLALOR.CDM.Models.DriveType;

namespace LANLALOR.CDM.ShellExtension {

    /// <summary>
    /// Registered for all files and for directories, so Explorer asks this class for a menu on any
    /// selection; SelectedItemPaths from the SharpShell base class supplies the paths every method
    /// below reads.
    /// </summary>
    [ComVisible(true)]
    [COMServerAssociation(AssociationType.AllFiles)]
    [COMServerAssociation(AssociationType.Directory)]
    public class CloudDriveMapperShell : SharpShell.SharpContextMenu.SharpContextMenu {

        /// <summary>
        /// Determines whether this instance [can show menu].
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if this instance [can show menu]; otherwise, <c>false</c>.
        /// </returns>
        protected override bool CanShowMenu() { //We always want to be able to show a context menu
            // Filtering happens in CreateMenu instead, which returns an empty strip when no action
            // applies.
            return true;
        }

        /// <summary>
        /// Creates the context menu. This can be a single menu item or a tree of them.
        /// </summary>
        /// <returns>
        /// The context menu for the shell context menu.
        /// </returns>
        protected override ContextMenuStrip CreateMenu() {

            // Create the menu strip.
            var menu = new ContextMenuStrip();
            // Reused for whichever entry each branch builds; the click lambdas capture
            // shellDetection and itemType, not this variable.
            ToolStripMenuItem menuItem = null;
            // Set by each branch that adds an entry; the parent submenu is attached only when at
            // least one entry was added.
            bool hasAnyItems = false;

            // Create a custom menu item.
            File.GetAttributes(SelectedItemPaths.First());
            // One blocking request per menu opening. Failures come back as a not-alive result with
            // no mappings rather than as an exception, so the checks below see IsAlive false and
            // offer only Tuck Away.
            ResponseShellDetection shellDetection = GetShellDetection();
            
            ToolStripMenuItem cloudDriveMapperMenuItem = new ToolStripMenuItem {
                Text = "Cloud Drive Mapper",
                Image = Resources.CDMLogo
            };

            //SPO Open
            if (SelectedItemPaths.Count() == 1 && IsOwned(shellDetection)) {
                // Unknown means the drive letter matched no mapping, so no SharePoint entry is
                // added.
                var itemType = OpenInSPODetection(shellDetection);
                if (itemType != SelectedItemType.Unknown) {
                    // Folder gives "Open folder", PreviewFile gives "Preview file", and both
                    // DownloadFile and Other give "Download file". Because a SharePointStatic
                    // mapping returns Other before the directory test, a folder on such a drive
                    // also shows the download text.
                    string menuText = itemType == SelectedItemType.Folder ? "Open folder in SharePoint Online" : itemType == SelectedItemType.PreviewFile ? "Preview file in SharePoint Online" : "Download file via SharePoint Online";
                    menuItem = new ToolStripMenuItem {
                        Text = menuText
                    };
                    // The closure uses the detection result and item type computed here, so a
                    // click does not query the service again.
                    menuItem.Click += (sender, eventArgs) => OpenInSPO(shellDetection, itemType);

                    cloudDriveMapperMenuItem.DropDownItems.Add(menuItem);
                    hasAnyItems = true;
                }
            }


            //TuckAway
            if (SelectedItemPaths.Count() > 1) {
                // Offered for two or more items whether or not the service is alive or the items
                // are on a mapped drive; the action is plain local file-system work.
                menuItem = new ToolStripMenuItem {
                    Text = "Tuck Away"
                };
                menuItem.Click += (sender, eventArgs) => TuckAway();

                cloudDriveMapperMenuItem.DropDownItems.Add(menuItem);
                hasAnyItems = true;
            }//Has no reason to do anything for one item since it would move the item back into its same folder

            //Cloudify Option
            if (shellDetection.IsAlive && SelectedItemPaths.Count() == 1 && !IsOwned(shellDetection)) {// Single Item and not inside a mapping
                // Without a OneDrive mapping, the entry is still shown, disabled and with the
                // requirement appended to its label, and no click handler is attached.
                bool OneDriveMapped = IsOneDriveMapped(shellDetection);
                string itemText = "Cloudify";
                menuItem = new ToolStripMenuItem { };
                if (!OneDriveMapped) {
                    itemText += " (OneDrive Mapping Required)";
                    menuItem.Enabled = false;
                } else {
                    menuItem.Click += (sender, eventArgs) => Cloudify(shellDetection);
                }
                menuItem.Text = itemText;
                cloudDriveMapperMenuItem.DropDownItems.Add(menuItem);
                hasAnyItems = true;
            }

            // An empty strip adds nothing to Explorer's menu, which is why CanShowMenu can return
            // true unconditionally.
            if (hasAnyItems) {
                menu.Items.Add(cloudDriveMapperMenuItem);
            }

            return menu;
        }


        #region CloudMapping Operation

        /// <summary>
        /// Returns false for a multi-selection without touching the disk; for one item it reads the
        /// attributes, which throws if the path does not exist.
        /// </summary>
        private bool IsDirectory() {//Determines if the item is a directory
            if (SelectedItemPaths.Count() > 1) {
                return false;
            }
            FileAttributes attributes = File.GetAttributes(SelectedItemPaths.First());
            if (attributes.HasFlag(FileAttributes.Directory)) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sends a ShellDetection request with an empty JSON object as body and copies the reply
        /// into a new ResponseShellDetection.
        /// </summary>
        private ResponseShellDetection GetShellDetection() {
            try {
                JSONRequest request = new JSONRequest();
                request.RequestType = RequestType.ShellDetection;
                request.RequestBody = JObject.Parse("{}");

                var cdmrpc = new CDMRPC.JSONActionTrigger();
                JSONResponse response = cdmrpc.TriggerRequest(request, 1500);
                // A null reply is turned into an exception so it takes the same failure path as a
                // transport error.
                if (response == null) {
                    throw new Exception("Response from CDM was null");
                }

                var cdmrpcResponse = response.ResponseBody.ToObject<ResponseShellDetection>();
                return new ResponseShellDetection(cdmrpcResponse.IsAlive, cdmrpcResponse.AllMappings, cdmrpcResponse.Message);
            }
            catch (CDMRPC.MismatchedResponseException error) {
                // Both catch branches build the same not-alive result with no mappings and the
                // serialized exception as its message, so callers never receive an exception from
                // this method.
                return new ResponseShellDetection(false, null, JsonConvert.SerializeObject(error));
            }
            catch (Exception error) {
                return new ResponseShellDetection(false, null, JsonConvert.SerializeObject(error));
            }

           
        }

        /// <summary>
        /// True only when the service is alive, reports at least one mapping, and one mapping's
        /// driveLetter equals the first character of the first selected path. Example: for
        /// D:\Docs\a.txt the key is "D".
        /// </summary>
        private bool IsOwned(ResponseShellDetection detection) {
            if (!detection.IsAlive) {
                return false;
            }
            if (detection.AllMappings == null || detection.AllMappings.Count() == 0) {
                return false;
            }

            // Only the first path is inspected; the callers that rely on this check act only on
            // single selections.
            string driveLetter = SelectedItemPaths.First()[0].ToString();
            if (string.IsNullOrEmpty(driveLetter)) {
                return false;
            }

            return (from d in detection.AllMappings where d.driveLetter.Equals(driveLetter) select d).Any();
        }

        /// <summary>
        /// True when the service is alive and at least one mapping has the MyOneDrive drive type;
        /// the drive letter of the selection plays no part.
        /// </summary>
        private bool IsOneDriveMapped(ResponseShellDetection detection) {
            if (!detection.IsAlive) {
                return false;
            }
            if (detection.AllMappings == null || detection.AllMappings.Count() == 0) {
                return false;
            }

            return (from d in detection.AllMappings where d.driveType.Equals(DriveType.MyOneDrive) select d).Any();
        }

        /// <summary>
        /// Builds a drive-relative path by removing the "X:\" prefix. Example: D:\Team\Plan.docx
        /// with driveLetter "D" gives Team\Plan.docx.
        /// </summary>
        private void OpenInSPO(ResponseShellDetection detection,SelectedItemType selectedItemType) {
            string driveLetter = SelectedItemPaths.First()[0].ToString();
            var GenMapping = detection.AllMappings?.FirstOrDefault(d => d.driveLetter.Equals(driveLetter));
            string driveRelativeUrlPath = SelectedItemPaths.First().Replace(driveLetter + @":\", "");

            // Folders, downloads and Other items open directly: the mapping's web URL, with
            // backslashes trimmed from its ends, is joined to the relative path with "/" and
            // handed to the default handler through Process.Start.
            if (selectedItemType == SelectedItemType.Folder || selectedItemType == SelectedItemType.DownloadFile || selectedItemType == SelectedItemType.Other) {
                Process.Start(GenMapping.primaryWebUrl.ToString().Trim('\\') + "/" + driveRelativeUrlPath);
                return;
            }

            // Previews need a URL from the service, so the mapping's lanlalorId and the relative
            // path are sent, and a browser opens only when a non-empty PreviewUrl comes back.
            if (selectedItemType == SelectedItemType.PreviewFile) {
                try {
                    JSONRequest request = new JSONRequest();
                    request.RequestType = RequestType.OpenPreviewFileInSPO;
                    request.RequestBody = JObject.FromObject(new RequestOpenPreviewInSPO { driveMappingId = GenMapping.lanlalorId, Path = driveRelativeUrlPath });

                    var cdmrpc = new CDMRPC.JSONActionTrigger();
                    JSONResponse response = cdmrpc.TriggerRequest(request, 1500);
                    if (response == null) {
                        throw new Exception("No valid response from Cloud Drive Mapper");
                    }

                    var requestPreviewResponse = response.ResponseBody.ToObject<ResponseOpenPreviewInSPO>();
                    if (!string.IsNullOrEmpty(requestPreviewResponse.PreviewUrl)) {
                        Process.Start(requestPreviewResponse.PreviewUrl);
                    }
                }
                catch (Exception error) {
                    // A null reply, a timeout or a parse failure all end here as a message box;
                    // nothing is opened.
                    MessageBox.Show(error.Message);
                }

            }
        }

        /// <summary>
        /// The order of checks matters: mapping lookup first, then the SharePointStatic
        /// short-circuit, then the directory test, then the extension. File.GetAttributes runs
        /// before any of them and throws for a path that no longer exists.
        /// </summary>
        private SelectedItemType OpenInSPODetection(ResponseShellDetection detection) {
            FileAttributes fileAttributes = File.GetAttributes(SelectedItemPaths.First());
            string fileExtension = Path.GetExtension(SelectedItemPaths.First());
            string driveLetter = SelectedItemPaths.First()[0].ToString();
            var GenMapping = detection.AllMappings?.FirstOrDefault(d => d.driveLetter.Equals(driveLetter));

            if (GenMapping == null) {
                return SelectedItemType.Unknown;
            }

            // Every item on a SharePointStatic mapping, folder or file, becomes Other, which
            // OpenInSPO handles with a direct URL.
            if (GenMapping.driveType == DriveType.SharePointStatic) {
                return SelectedItemType.Other;
            }

            if (fileAttributes.HasFlag(FileAttributes.Directory)) {//Selected Item is a folder defintely so handle it
                return SelectedItemType.Folder;
            }

            //Could be a file now let's check
            if (fileExtension == null) {
                return SelectedItemType.Unknown;
            }

            // Only the lookup table decides between preview and download. An unlisted extension
            // gives DownloadFile.
            if (IsPreviewExtension()) {
                return SelectedItemType.PreviewFile;
            } else {
                return SelectedItemType.DownloadFile;
            }
        }

        //https://support.microsoft.com/en-gb/office/modifying-downloading-or-deleting-onedrive-or-onedrive-for-business-files-on-the-web-1830c80c-f1c2-42d7-8004-ce08ad884ad1
        private bool IsPreviewExtension() {
            // Rebuilt on every call; entries are lowercase and carry no leading dot, and names
            // listed twice make no difference to Contains.
            var PreviewExtensions = new List<string> { "abap", "ada", "adp", "ahk", "as", "as3", "asc", "ascx", "asm", "asp", "awk", "bas", "bash", "bash_login", "bash_logout", "bash_profile", "bashrc", "bat", "bib", "bsh", "build", "builder", "c", "c++", "capfile", "cbk", "cc", "cfc", "cfm", "cfml", "cl", "clj", "cmake", "cmd", "coffee", "cpp", "cpt", "cpy", "cs", "cshtml", "cson", "csproj", "css", "ctp", "cxx", "d", "ddl", "di", "dif", "diff", "disco", "dml", "dtd", "dtml", "el", "emake", "erb", "erl", "f90", "f95", "fs", "fsi", "fsscript", "fsx", "gemfile", "gemspec", "gitconfig", "go", "groovy", "gvy", "h", "h++", "haml", "handlebars", "hbs", "hrl", "hs", "htc", "html", "hxx", "idl", "iim", "inc", "inf", "ini", "inl", "ipp", "irbrc", "jade", "jav", "java", "js", "json", "jsp", "jsx", "l", "less", "lhs", "lisp", "log", "lst", "ltx", "lua", "m", "make", "markdn", "markdown", "md", "mdown", "mkdn", "ml", "mli", "mll", "mly", "mm", "mud", "nfo", "opml", "osascript", "out", "p", "pas", "patch", "php", "php2", "php3", "php4", "php5", "pl", "plist", "pm", "pod", "pp", "profile", "properties", "ps", "ps1", "pt", "py", "pyw", "r", "rake", "rb", "rbx", "rc", "re", "readme", "reg", "rest", "resw", "resx", "rhtml", "rjs", "rprofile", "rpy", "rss", "rst", "rxml", "s", "sass", "scala", "scm", "sconscript", "sconstruct", "script", "scss", "sgml", "sh", "shtml", "sml", "sql", "sty", "tcl", "tex", "text", "textile", "tld", "tli", "tmpl", "tpl", "txt", "vb", "vi", "vim", "wsdl", "xaml", "xhtml", "xoml", "xml", "xsd", "xsl", "xslt", "yaml", "yaws", "yml", "zsh", "htm", "html", "markdown", "md", "url", "rtf", "arw", "cr2", "crw", "dng", "odp", "ods", "odt", "epub", "cur", "ico", "icon", "vsd", "vsdx", "eml", "msg", "csv", "dic", "doc", "docm", "docx", "dotm", "dotx", "pot", "potm", "potx", "pps", "ppsm", "ppsx", "ppt", "pptm", "pptx", "xd", "xls", "xlsb", "xlsx", "sltx", "log", "key", "gif", "heic", "heif", "jpeg", "jpg", "jpe", "mef", "mrw", "nef", "nrw", "orf", "pano", "pef", "png", "rw2", "spm", "tif", "tiff", "xbm", "xcf", "hcp", "ply", "dcm", "dcm30", "dicm", "dicom", "z", "zip", "erf", "fbx", "dwg", "3g2", "3gp", "asf", "bmp", "hevc", "m2ts", "m4v", "mov", "mp3", "mp4", "mp4v", "mts", "ts", "wmv", "ai", "pdf", "psb", "psd", "movie", "pages", "pict", "sketch", "3mf", "cool", "glb", "gltf", "obj", "stl" };

            // Lowercased before matching. Example: Report.DOCX gives ".docx", trimmed to "docx",
            // which is listed; a name without an extension gives an empty string that matches
            // nothing, so the item becomes DownloadFile.
            string ext = Path.GetExtension(SelectedItemPaths.First())?.ToLowerInvariant();
            if (ext == null) {
                return false;
            }
            return PreviewExtensions.Contains(ext.TrimStart('.'));
        }

        /// <summary>
        /// All the selected items are moved to a folder inside the containing folder called TuckedAway if there is already one then _1 then _2 and so forth
        /// </summary>
        private void TuckAway() {//When multple files,copy the underlying files and move them
            // Every item is moved into the folder created under the first item's parent, whatever
            // folder the other items sit in.
            string parentFolderPath = Directory.GetParent(SelectedItemPaths.First()).FullName;
            bool hasDirectoryBeenCreated = false;
            string NameExtension = "";
            int counter = 0;

            // Tries "TuckedAway", then "TuckedAway_1", "TuckedAway_2" and so on, until a name that
            // does not exist yet is created; when it cannot be created, nothing is moved.
            while (!hasDirectoryBeenCreated) {
                string possibleNewFolder = Path.Combine(parentFolderPath, "TuckedAway" + NameExtension);
                if (!Directory.Exists(possibleNewFolder)) {
                    try {
                        Directory.CreateDirectory(possibleNewFolder).Refresh();
                        hasDirectoryBeenCreated = true;
                    } catch (Exception error) {
                        MessageBox.Show("Unable to create the tucked away folder: " + error.Message);
                        return;
                    }
                } else {
                    // Example: if TuckedAway and TuckedAway_1 exist, the counter reaches 2 and
                    // TuckedAway_2 is created.
                    counter++;
                    NameExtension = "_" + counter;
                }
            }

            // Each item is moved on its own; a failure shows a message and the loop goes on with
            // the remaining items, so a partial move is possible.
            foreach (string selectedItem in SelectedItemPaths) {
                try {
                    FileAttributes attributes = File.GetAttributes(selectedItem);
                    // Rebuilt from the same NameExtension the loop above settled on, so it names
                    // the folder just created.
                    string newFolder = Path.Combine(parentFolderPath, "TuckedAway" + NameExtension);
                    if (attributes.HasFlag(FileAttributes.Directory)) {
                        // The folder's own name is taken by removing the parent path from the full
                        // path.
                        string folderNameOnly = selectedItem.Replace(parentFolderPath, "");
                        Directory.Move(selectedItem, newFolder + @"\" + folderNameOnly);
                    } else {
                        // Files keep their file name inside the new folder.
                        File.Move(selectedItem, newFolder + @"\" + Path.GetFileName(selectedItem));
                    }
                } catch (Exception) {
                    MessageBox.Show("Unable to move item " + selectedItem + " to the tucked away folder");
                }
            }
        }

        /// <summary>
        /// The selected item(s) are moved to a location in Drive + a created link with _1 appended if required to the file name is left in its place. This will appear as if it has not really moved the file
        /// </summary>
        private void Cloudify(ResponseShellDetection detection) {
            // Uses the first MyOneDrive mapping; with none it returns silently, though the menu
            // already disables the entry in that case.
            try {
                var GenMapping = detection.AllMappings?.FirstOrDefault(d => d.driveType.Equals(DriveType.MyOneDrive));

                if (GenMapping == null) {
                    return;
                }

                string sourcePath = SelectedItemPaths.First();
                string fileExtension = Path.GetExtension(sourcePath);
                FileAttributes fileAttributes = File.GetAttributes(sourcePath);
                // Folders pass this check with or without an extension.
                if (fileExtension == null && !fileAttributes.HasFlag(FileAttributes.Directory)) {
                    throw new Exception("You can only Cloudify files with an extension");
                }

                string sourceFolder = Directory.GetParent(sourcePath).FullName;
                string destinationPath = null;
                // For a file, the extension text is removed from the file name (C:\Work\report.pdf
                // gives "report" and ".pdf"); for a folder, the parent path is removed from the
                // full path.
                string fileName = !string.IsNullOrEmpty(fileExtension) ? Path.GetFileName(sourcePath).Replace(fileExtension, "") : sourcePath.Replace(sourceFolder, "");
                bool useFolderMethod = false;
                bool hasFindEmptySpace = false;
                JSONResponse response = null;
                string FileNameExtension = "";
                int numberOfTriesNeeded = 0;

                while (!hasFindEmptySpace) {
                    // Targets the root of the OneDrive drive. Example: with drive "O", the first
                    // try is O:\report.pdf, then O:\report_1.pdf, O:\report_2.pdf and so on while
                    // each exists.
                    destinationPath = GenMapping.driveLetter + @":\" + fileName + FileNameExtension + fileExtension;
                    // Files are checked with File.Exists and folders with Directory.Exists, so a
                    // folder of the same name does not block a file from taking that name, nor the
                    // other way round.
                    if (!File.Exists(destinationPath) && !fileAttributes.HasFlag(FileAttributes.Directory)) { //Mode to handle just a file
                        JSONRequest moveItem = new JSONRequest();
                        moveItem.RequestType = RequestType.MoveItem;
                        moveItem.RequestBody = JObject.FromObject(new RequestMoveItem { SourcePath = sourcePath, DestinationPath = destinationPath, IsDirectory = false });

                        var cdmrpc = new CDMRPC.JSONActionTrigger();
                        // The service performs the move; its reply says whether it took it on.
                        response = cdmrpc.TriggerRequest(moveItem, 1500);

                        // The loop stops after a single request whatever the reply says; success
                        // is judged once the loop has ended.
                        hasFindEmptySpace = true;
                    } else if (!Directory.Exists(destinationPath) && fileAttributes.HasFlag(FileAttributes.Directory)) {//Mode to handle just a folder
                        JSONRequest moveItem = new JSONRequest();
                        moveItem.RequestType = RequestType.MoveItem;
                        moveItem.RequestBody = JObject.FromObject(new RequestMoveItem { SourcePath = sourcePath, DestinationPath = destinationPath, IsDirectory = true });

                        var cdmrpc = new CDMRPC.JSONActionTrigger();
                        response = cdmrpc.TriggerRequest(moveItem, 1500);

                        // Only used to choose the word "folder" or "file" in the final message.
                        useFolderMethod = true;
                        hasFindEmptySpace = true;
                    } else {
                        numberOfTriesNeeded++;
                        FileNameExtension = "_" + numberOfTriesNeeded;
                    }
                }

                // A missing reply, a missing body or MoveActioned false all raise an exception
                // carrying the service's message or a fallback text, which the outer catch shows.
                var moveResponse = response?.ResponseBody?.ToObject<ResponseMoveItem>();
                if (moveResponse == null || !moveResponse.MoveActioned) {
                    throw new Exception(moveResponse?.Message ?? "No valid response from Cloud Drive Mapper");
                }

                string fileOrFolderString = useFolderMethod ? "folder" : "file";
                // This method does not wait for the move; it only reports that the service
                // accepted the request.
                MessageBox.Show("Depending on the size of the " + fileOrFolderString + " this may take a while to complete but once completed the shortcut will appear in its original place");
            } catch (Exception error) {
                // Covers the extension check, the RPC calls and any file-system errors from
                // GetAttributes or GetParent.
                MessageBox.Show("Unable to cloudify your file: " + error.Message);
            }
        }


        #endregion
    }
}
