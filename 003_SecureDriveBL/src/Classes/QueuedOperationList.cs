/*
 * Queues remote storage work as server tasks and runs their steps one at a time against the server
 * through BLManager.Instance. The public calls (upload, create folder, delete, rename, move,
 * download) go through EnqueueServerTask, which creates a ServerTask and expands it into numbered
 * QueuedOperationNode entries in Operations, with COMMIT entries inserted after batches.
 * ProcessQueue repeatedly takes the lowest-numbered node that is neither locked nor processed and
 * hands it to ProcessOperation. ProcessOperation dispatches on the node's type and records a
 * success in the task's KeysToCommit or a failure in KeysInError. A COMMIT node sends the
 * collected keys to RequestCommit, marks those nodes processed and removes the task once all its
 * counted operations are done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SecureDrive.Api.Interfaces;
using SecureDrive.BL;
using SecureDrive.BL.Manager;
using System.Text.RegularExpressions;
using SecureDrive.Model.Enum;
using SecureDrive.Model.Proof;
using SecureDrive.BL.Interfaces;
using SecureDrive.Model.DeclareOperationRequest;
using SecureDrive.Model.RequestCommit;
using SecureDrive.Model.FileList;
using SecureDrive.Model.BlackList;
using System.Threading.Tasks;

namespace SecureDrive.BL.Classes
{
    public class QueuedOperationList
    {
        /// <summary>
        /// PutElement accepts keys with this prefix only when GetEzPersonal returns a true Result;
        /// otherwise it sets _ErrorOccurred and empties both queues.
        /// </summary>
        private const string TOPSECRETAREA = "SecureVault/";

        /// <summary>
        /// Guards Operations and Tasks during adds, removals, clears, full scans and the
        /// check-then-lock step that claims a node.
        /// </summary>
        private object _MyLock = new object();
        /// <summary>
        /// Serializes whole ProcessQueue runs, so a second caller on another thread waits until the
        /// running drain finishes.
        /// </summary>
        private object _ProcessQueueLock = new object();
        /// <summary>
        /// Protects _IsProcessing, which makes a nested ProcessQueue call on the same thread return
        /// at once, since C# lock is reentrant for the owning thread.
        /// </summary>
        private object _ProcessLock = new object();

        /// <summary>
        /// Batch size for folder work: RecursiveDelete and RecursiveMove add a COMMIT whenever
        /// _commitcounter reaches a multiple of this value. For example, deleting 120 files in one
        /// folder yields commits after 50, 100 and 120 files, then one more for the folder itself.
        /// </summary>
        private const int OPERATIONPERCOMMIT = 50;
        /// <summary>
        /// Last ID handed out by Counter; because the getter increments first, Operations keys
        /// start at 1.
        /// </summary>
        private int _counter = 0;
        /// <summary>
        /// Non-download operations enqueued since the last AddCommit or since the current task
        /// began; the batching tests in the recursive helpers read it.
        /// </summary>
        private int _commitcounter = 0;
        private int _idtask = 0;

        private bool _IsProcessing = false;

        /// <summary>
        /// Raised when a restricted upload or a download is refused. EnqueueServerTask,
        /// RecursiveMove and the ProcessQueue loop clear the queues when they see it, and
        /// ProcessQueue resets it at the start of each run.
        /// </summary>
        private bool _ErrorOccurred = false;

        ICrypto crypto;
        IRestClient http;
        ISaveFile saveFile;

        public List<ServerTask> Tasks;
        /// <summary>
        /// Queued steps keyed by Counter IDs; PopID walks them in ascending key order, so enqueue
        /// order is execution order.
        /// </summary>
        public Dictionary<int, QueuedOperationNode> Operations;

        /// <summary>
        /// Messages from LogError and from exceptions caught in ProcessQueue; emptied at the start
        /// of every ProcessQueue run.
        /// </summary>
        public List<string> Errors;

        /// <summary>
        /// crypto hashes node data and is handed to each node, saveFile writes downloaded bytes,
        /// and http performs the upload for NEWFILE steps.
        /// </summary>
        public QueuedOperationList(ICrypto crypto, ISaveFile saveFile, IRestClient http)
        {
            this.crypto = crypto;
            this.saveFile = saveFile;
            this.http = http;

            Operations = new Dictionary<int, QueuedOperationNode>();
            Errors = new List<string>();

            Tasks = new List<ServerTask>();
        }

        /// <summary>
        /// Reading Counter changes state: each get increments _counter and returns the new value,
        /// so the first read after construction gives 1 and every read is a fresh ID. Setting it
        /// restarts the sequence from the given value.
        /// </summary>
        public int Counter
        {
            set
            {
                _counter = value;
            }
            get
            {
                _counter++;
                return _counter;
            }
        }

        /// <summary>
        /// Same increment-on-read pattern as Counter, backed by _idtask.
        /// </summary>
        public int IDTask
        {
            set
            {
                _idtask = value;
            }
            get
            {
                _idtask++;
                return _idtask;
            }
        }

        private bool CheckProof(SkipList list)
        {
            bool ret = false;
            foreach (var element in list.Leaf)
            {
                string file = element.pathname;
                var files = BLManager.Instance.CurrentFiles;
            }

            return ret;
        }

        /// <summary>
        /// Fetches node.Path through BLManager.DownloadFile and writes the bytes to
        /// node.PairedPathName, the local target passed to DownloadFile. Result is true only when
        /// the download succeeded, returned data and the save succeeded; Data is never set, so
        /// downloads carry no skip list.
        /// </summary>
        private IBLResult<SkipList> ProcessDownload(int ID, QueuedOperationNode node)
        {
            var ret = new BLResult<SkipList>();
            ret.Result = false;

            var result = BLManager.Instance.DownloadFile(node.Path);

            ret.ResponseHttpStatusCode = result.ResponseHttpStatusCode;
            if (result.Result == true && result.Data != null)
            {
                ret.Result = saveFile.SaveFile(result.Data, node.PairedPathName);
            }

            return ret;
        }

        /// <summary>
        /// Requests the server operation for this ID, merges the proof skip lists into the result,
        /// then uploads node.Data to the upload_url from the response.
        /// </summary>
        private IBLResult<SkipList> ProcessNewFile(int ID, QueuedOperationNode node)
        {
            var ret = new BLResult<SkipList>();
            ret.Result = false;

            var result = BLManager.Instance.GetOperationRequest(ID, node.GetOperationRequestParam());

            SkipList skipres = null;
            SkipList newskip = null;
            ret.ResponseHttpStatusCode = result.ResponseHttpStatusCode;
            if (result.Result == true && result.Data != null && result.Data.proof != null)
            {
                // Only the first two entries in SkipListDictionary's enumeration order are used:
                // the first becomes the result and the second is merged into it. Any later entries
                // are ignored.
                int i = 0;
                foreach (var element in result.Data.proof.SkipListDictionary.Keys)
                {
                    i++;

                    if (i == 1)
                    {
                        skipres = result.Data.proof.SkipListDictionary[element];
                    }

                    if (i == 2)
                    {
                        newskip = result.Data.proof.SkipListDictionary[element];
                    }
                }

                if (skipres != null)
                {
                    // Merge is applied to clones rather than to the lists held in the response
                    // object.
                    skipres = skipres.Clone();

                    if (newskip != null)
                    {
                        newskip = newskip.Clone();

                        skipres.Merge(newskip);
                    }

                    ret.Result = true;
                    ret.Data = skipres;
                }


                // Content-MD5 uses the Base64 digest computed in EnqueueOperation. The encryption
                // headers are added only when DEK or IV is set, each name prefixed with
                // HeaderPrefix.
                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict.Add("Content-MD5", node.MD5HashBase64);
                dict.Add("Content-Type", node.GetMimeType());

                if (node.DEK != null)
                {
                    dict.Add(node.HeaderPrefix + "encryption-dek", node.GetDEKEncoded());
                }

                if (node.IV != null)
                {
                    dict.Add(node.HeaderPrefix + "encryption-iv", node.GetIVEncoded());
                }

                // The upload outcome overwrites Result, so a valid proof followed by a failed
                // upload returns false while Data still holds the merged skip list.
                ret.Result = http.UploadFile(result.Data.upload_url, node.Data, dict);
            }
            return ret;
        }

        /// <summary>
        /// Requests the operation for this ID and merges the first two proof skip lists like
        /// ProcessNewFile, but sends no data. Result is true exactly when the request succeeded and
        /// a first skip list was present.
        /// </summary>
        private IBLResult<SkipList> DeleteElement(int ID, QueuedOperationNode node)
        {
            BLResult<SkipList> ret = new BLResult<SkipList>();
            ret.Result = false;
            var result = BLManager.Instance.GetOperationRequest(ID, node.GetOperationRequestParam());
            ret.ResponseHttpStatusCode = result.ResponseHttpStatusCode;
            SkipList skipres = null;
            SkipList newskip = null;
            if (result.Result == true && result.Data != null && result.Data.proof != null)
            {
                int i = 0;
                foreach (var element in result.Data.proof.SkipListDictionary.Keys)
                {
                    i++;

                    if (i == 1)
                    {
                        skipres = result.Data.proof.SkipListDictionary[element];
                    }

                    if (i == 2)
                    {
                        newskip = result.Data.proof.SkipListDictionary[element];
                    }
                }

                if (skipres != null)
                {
                    skipres = skipres.Clone();

                    if (newskip != null)
                    {
                        newskip = newskip.Clone();

                        skipres.Merge(newskip);
                    }

                    ret.Result = true;
                    ret.Data = skipres;
                }
            }
            return ret;
        }

        /// <summary>
        /// Same flow as DeleteElement. The request parameters come from the node, which for a copy
        /// carries the source key in PairedPathName and the etag in MD5HashHex.
        /// </summary>
        private IBLResult<SkipList> CopyElement(int ID, QueuedOperationNode node)
        {
            BLResult<SkipList> ret = new BLResult<SkipList>();
            ret.Result = false;
            var result = BLManager.Instance.GetOperationRequest(ID, node.GetOperationRequestParam());
            ret.ResponseHttpStatusCode = result.ResponseHttpStatusCode;
            SkipList skipres = null;
            SkipList newskip = null;
            if (result.Result == true && result.Data != null && result.Data.proof != null)
            {
                int i = 0;
                foreach (var element in result.Data.proof.SkipListDictionary.Keys)
                {
                    i++;

                    if (i == 1)
                    {
                        skipres = result.Data.proof.SkipListDictionary[element];
                    }

                    if (i == 2)
                    {
                        newskip = result.Data.proof.SkipListDictionary[element];
                    }
                }

                if (skipres != null)
                {
                    skipres = skipres.Clone();

                    if (newskip != null)
                    {
                        newskip = newskip.Clone();

                        skipres.Merge(newskip);
                    }

                    ret.Result = true;
                    ret.Data = skipres;
                }
            }
            return ret;
        }

        /// <summary>
        /// Appends a COMMIT node for task and then resets _commitcounter, which also discards the
        /// increment EnqueueOperation made for the COMMIT itself. The next batch therefore counts
        /// from zero.
        /// </summary>
        private void AddCommit(ServerTask task)
        {
            EnqueueOperation("", null, OperationType.COMMIT, "", "", "", task, null);
            _commitcounter = 0;
        }

        /// <summary>
        /// Shared by UploadFile and CreateFolder; registers the key in the cached file list and
        /// queues a NEW task.
        /// </summary>
        private void PutElement(string object_key, byte[] filedata)
        {
            if (object_key.StartsWith(TOPSECRETAREA))
            {
                //Se non sei un utente ezpersonal allora esci
                if (BLManager.Instance.GetEzPersonal().Result == false)
                {
                    _ErrorOccurred = true;
                    ClearQueues();
                    return;
                }
            }

            // Prefix, DEK and IV stay empty here, so uploads started this way carry no encryption
            // headers in ProcessNewFile.
            string httpheaderprefix = "";
            byte[] DEK = null;
            byte[] IV = null;

            var files = BLManager.Instance.CurrentFiles;

            // The key is listed in the cached file list before the upload runs; LogError removes
            // it again if the NEW task fails. When no file list is loaded, this step is skipped.
            if (files != null && !files.Exists(object_key))
            {
                File file = new File();
                file.key = object_key;
                file.size = filedata.Length;
                files.files_list.Add(file);
            }

            EnqueueServerTask(object_key, filedata, ServerTaskType.NEW, httpheaderprefix, "", "", IV, DEK);
        }

        /// <summary>
        /// A key counts as a folder when its last character is '/'. An empty string throws, because
        /// index -1 is out of range.
        /// </summary>
        private bool IsFolder(string Path)
        {
            return Path[Path.Length - 1] == '/';
        }

        /// <summary>
        /// Turns a glob whose only wildcard is '*' into an anchored regex. For 'tmp*.log', escaping
        /// gives 'tmp\*\.log', the escaped star becomes '.*', and the result is '^tmp.*\.log$'.
        /// Characters such as '?' stay literal.
        /// </summary>
        public static String WildcardToRegex(String pattern)
        {
            return "^" + Regex.Escape(pattern).
                              Replace("\\*", ".*") +
                              "$";
        }

        /// <summary>
        /// Runs for a COMMIT node that ProcessOperation has already claimed, which is why the node
        /// must be locked and unprocessed here.
        /// </summary>
        private IBLResult<SkipList> Commit(int ID)
        {
            BLResult<SkipList> ret = new BLResult<SkipList>();
            ret.Result = false;
            QueuedOperationNode Node = null;
            lock (_MyLock)
            {
                if (Operations.ContainsKey(ID))
                {
                    var element = Operations[ID];
                    if (element.IsProcessed == false && element.IsLocked == true)
                    {
                        Node = element;
                    }
                }
            }

            if (Node == null)
            {
                return ret;
            }

            // The request lists every key that succeeded since this task's previous commit,
            // together with the current basis.
            string frombasis = BLManager.Instance.CurrentBasis;
            IRequestCommitParams data = new RequestCommitParams();
            data.achieved_operations = new List<int>();
            var task = Operations[ID].Task;
            foreach (var element in task.KeysToCommit)
            {
                data.achieved_operations.Add(element);
            }
            data.from_basis = frombasis;

            var ret2 = BLManager.Instance.RequestCommit(data);

            ret.Result = ret2.Result;
            if (ret.Result == false)
            {
                //Aggiungo l'errore alla lista
                LogError(ID);
            }

            //Elimino le vecchie tasks
            lock (_MyLock)
            {
                ServerTask task2 = null;
                // Each committed or failed step adds one to its task's ProcessedOperations. The
                // COMMIT node itself is not counted, matching OperationTotal, which never includes
                // commits.
                foreach (var element in task.KeysToCommit)
                {
                    if (Operations.ContainsKey(element))
                    {
                        var node = Operations[element];
                        node.IsProcessed = true;
                        node.IsLocked = false;
                        node.Task.ProcessedOperations++;
                    }
                }

                foreach (var element in task.KeysInError)
                {
                    if (Operations.ContainsKey(element))
                    {
                        var node = Operations[element];
                        node.IsProcessed = true;
                        node.IsLocked = false;
                        node.Task.ProcessedOperations++;
                    }
                }

                {
                    var node = Operations[ID];
                    node.IsProcessed = true;
                    node.IsLocked = false;

                    task2 = node.Task;

                    // When every counted step is accounted for, the task and all its nodes leave
                    // Operations and Tasks. For example, a file MOVE has OperationTotal 2; once
                    // COPY and DELETE are in KeysToCommit, this commit raises ProcessedOperations
                    // to 2 and deletes the task.
                    if (node.Task.ProcessedOperations == node.Task.OperationTotal)
                    {
                        DeleteTask(task2);
                    }
                }
            }

            // Refreshes the file list after every commit, whether or not the server accepted it.
            BLManager.Instance.UpdateFileList();

            // Clearing both key sets lets the task's next COMMIT submit only the steps that follow
            // this one.
            task.KeysToCommit.Clear();
            task.KeysInError.Clear();

            return ret;
        }

        /// <summary>
        /// Keys are collected before removal because a Dictionary cannot be modified while it is
        /// being enumerated.
        /// </summary>
        private void DeleteTask(ServerTask TaskToDelete)
        {
            lock (_MyLock)
            {
                var query = Operations.Where(element => TaskCondition(element, TaskToDelete));
                List<int> ListToRemove = new List<int>();
                foreach (var element in query)
                {
                    ListToRemove.Add(element.Key);
                }

                foreach (var element in ListToRemove)
                {
                    Operations.Remove(element);
                }

                Tasks.Remove(TaskToDelete);
            }
        }

        /// <summary>
        /// Builds a message from the owning task's type and path. For a failed NEW, it also removes
        /// the path that PutElement added to the cached file list. The node must still be in
        /// Operations, or the lookup throws.
        /// </summary>
        private void LogError(int ID)
        {
            var task = Operations[ID].Task;
            string Log = "";
            switch (task.Type)
            {
                case ServerTaskType.NEW:
                    Log = "L'operazione di inserimento di {0} è fallita.";
                    BLManager.Instance.CurrentFiles.RemoveFile(task.Path);
                    break;
                case ServerTaskType.DOWNLOAD:
                    Log = "L'operazione di download di {0} è fallita.";
                    break;
                case ServerTaskType.DELETE:
                    Log = "L'operazione di eliminazione di {0} è fallita.";
                    break;
                case ServerTaskType.MOVE:
                    Log = "L'operazione di spostamento di {0} è fallita.";
                    break;
                case ServerTaskType.RENAME:
                    Log = "L'operazione di rinominazione di {0} è fallita.";
                    break;
            }

            // Each message is a format string whose {0} receives the task path.
            Log = string.Format(Log, task.Path);

            Errors.Add(Log);
        }

        //This function gets the ID of the first ID with the highest priority that is not in another thread
        private int? PopID()
        {
            // Returns null when no node is free. The Key != 0 test works because FirstOrDefault
            // yields a default pair with Key 0 when nothing matches, and real IDs start at 1.
            int? ret = null;

            lock (_MyLock)
            {
                var query = Operations.OrderBy(element => element.Key).FirstOrDefault(element => PopCondition(element));
                if (query.Key != 0)
                {
                    ret = query.Key;
                }
            }

            return ret;
        }

        /// <summary>
        /// A node is free to run only while it is neither claimed by ProcessOperation nor already
        /// finished.
        /// </summary>
        private bool PopCondition(KeyValuePair<int, QueuedOperationNode> Element)
        {
            if (Element.Value.IsLocked == false && Element.Value.IsProcessed == false)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Compares tasks by reference, so only nodes created for this exact ServerTask instance
        /// match.
        /// </summary>
        private bool TaskCondition(KeyValuePair<int, QueuedOperationNode> Element, ServerTask TaskToDelete)
        {
            if (Element.Value.Task == TaskToDelete)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Enqueues deletes depth-first for the entries FilterFile returns: a subfolder's contents
        /// come before the subfolder itself, and the top folder is deleted last in its own commit.
        /// For example, 120 files in one folder give batches of 50, 50, 20 and then 1.
        /// </summary>
        private void RecursiveDelete(FileListResult files, string path, ServerTask node, bool FirstTime = true)
        {
            var filtered = files.FilterFile(path);
            foreach (var element in filtered)
            {
                if (element.IsFolder() == true)
                {
                    RecursiveDelete(files, element.key, node, false);
                }

                EnqueueOperation(element.key, null, OperationType.DELETE, "", null, null, node, null);
                node.OperationTotal++;

                if (_commitcounter % OPERATIONPERCOMMIT == 0)
                {
                    AddCommit(node);
                }
            }

            // Closes a partial batch at the end of each level, including nested calls.
            if (_commitcounter % OPERATIONPERCOMMIT != 0)
            {
                AddCommit(node);
            }

            if (FirstTime == true)
            {
                EnqueueOperation(path, null, OperationType.DELETE, "", null, null, node, null);
                node.OperationTotal++;
                AddCommit(node);
            }
        }

        /// <summary>
        /// Moves a folder by recreating it under basenewpath. It creates the new folder key and new
        /// subfolder keys, copies each file to its new key and deletes the old one, recurses into
        /// the moved subfolders, deletes the old subfolder keys, and finally deletes the source
        /// folder.
        /// </summary>
        private void RecursiveMove(FileListResult files, string path, string basenewpath, ServerTask node, bool FirstTime = true)
        {
            var filtered = files.FilterFile(path);
            var foldersmoved = new List<File>();

            var folderfile = files.GetFile(path);

            if (FirstTime == true && folderfile != null)
            {
                // On the top-level call only, and only when the source folder itself is in the
                // file list, the destination folder is created first as an empty NEWFILE in its
                // own commit.
                EnqueueOperation(basenewpath, new byte[] { }, OperationType.NEWFILE, "", null, null, node, null);
                node.OperationTotal++;
                AddCommit(node);
            }

            //Effettuo l'iterazione e aggiorno i file da spostare
            foreach (var element in filtered)
            {
                // Replaces only the first occurrence of path in the key; doubling '$' keeps
                // Regex.Replace from reading it as a group reference. Example: path 'a/',
                // basenewpath 'b/x/' and key 'a/c.txt' give 'b/x/c.txt'.
                string newname = new Regex(Regex.Escape(path)).Replace(element.key, basenewpath.Replace("$", "$$"), 1);

                if (element.IsFolder() == true)
                {
                    foldersmoved.Add(element);
                    EnqueueOperation(newname, new byte[] { }, OperationType.NEWFILE, "", null, null, node, null);
                    node.OperationTotal++;

                    if (_commitcounter % OPERATIONPERCOMMIT == 0)
                    {
                        AddCommit(node);
                    }
                }
                else
                {
                    // A file adds two steps, so a commit is inserted first when only one slot is
                    // left, keeping each COPY with its DELETE. With _commitcounter at 49, 49 >= 49
                    // triggers a commit, and the pair then takes counts 1 and 2.
                    if (_commitcounter % OPERATIONPERCOMMIT >= OPERATIONPERCOMMIT - 1)
                    {
                        AddCommit(node);
                    }
                    EnqueueOperation(newname, null, OperationType.COPY, "", element.key, element.etag, node, null);
                    EnqueueOperation(element.key, null, OperationType.DELETE, "", null, null, node, null);
                    node.OperationTotal += 2;
                }

            }

            // _counter is the newest ID, so this closes the current batch before recursing unless
            // the last node queued is already a COMMIT.
            if (Operations.ContainsKey(_counter) && Operations[_counter].Operation != OperationType.COMMIT)
            {
                AddCommit(node);
            }

            //Effettuo l'iterazione delle cartelle spostate
            foreach (var element in foldersmoved)
            {
                // Each subfolder is moved after this level's batch is closed, using the same
                // first-occurrence replacement to build its new base. The old subfolder key is
                // deleted only after its contents are queued.
                RecursiveMove(files, element.key, new Regex(Regex.Escape(path)).Replace(element.key, basenewpath.Replace("$", "$$"), 1), node, false);
                EnqueueOperation(element.key, null, OperationType.DELETE, "", null, null, node, null);
                node.OperationTotal++;
                if (_commitcounter % OPERATIONPERCOMMIT == 0)
                {
                    AddCommit(node);
                }
            }

            if (_commitcounter % OPERATIONPERCOMMIT != 0)
            {
                AddCommit(node);
            }

            if (FirstTime == true)
            {
                node.OperationTotal++;
                EnqueueOperation(path, null, OperationType.DELETE, "", null, null, node, null);
                AddCommit(node);
            }

            // If a refused operation set the flag during expansion, everything queued so far is
            // dropped.
            if (_ErrorOccurred == true)
            {
                ClearQueues();
            }
        }

        /// <summary>
        /// Creates one node under the next Counter ID, stores it under _MyLock and returns the ID.
        /// DOWNLOAD steps do not raise _commitcounter because they never go through a COMMIT.
        /// </summary>
        public int EnqueueOperation(string path, byte[] file, OperationType type, string headerprefix, string pairedpathname = null, string etag = null, ServerTask Task = null, byte[] DEK = null, byte[] IV = null)
        {
            if (type != OperationType.DOWNLOAD)
            {
                _commitcounter++;
            }
            int ID = Counter;
            QueuedOperationNode node = new QueuedOperationNode(crypto);
            node.Operation = type;
            node.Path = path;
            node.Data = file;
            // Without an etag, the MD5 of the data is computed in both hex and Base64. With an
            // etag, as for copies, the etag is stored as MD5HashHex and the Base64 digest is not
            // set.
            if (etag == null)
            {
                node.MD5HashHex = crypto.MD5Bytes(file, "Hex");
                node.MD5HashBase64 = crypto.MD5Bytes(file, "Base64");
            }
            else
            {
                node.MD5HashHex = etag;
            }
            node.HeaderPrefix = headerprefix;
            node.PairedPathName = pairedpathname;
            node.Task = Task;
            node.DEK = DEK;
            node.IV = IV;

            lock (_MyLock)
            {
                Operations.Add(ID, node);
            }
            return ID;
        }

        //Operation process
        public IBLResult<SkipList> ProcessOperation(int ID)
        {
            QueuedOperationNode Node = null;
            lock (_MyLock)
            {
                var element = Operations[ID];
                if (element.IsProcessed == false && element.IsLocked == false)
                {
                    Node = element;
                    Node.IsLocked = true;
                }
            }

            if (Node == null)
            {
                return new BLResult<SkipList>() { Result = false };
            }

            IBLResult<SkipList> ret = null;

            var task = Operations[ID].Task;

            switch (Node.Operation)
            {

                case OperationType.NEWFILE:
                    {
                        ret = ProcessNewFile(ID, Node);
                        break;
                    }
                case OperationType.DOWNLOAD:
                    {
                        ret = ProcessDownload(ID, Node);
                        break;
                    }
                case OperationType.DELETE:
                    {
                        ret = DeleteElement(ID, Node);
                        break;
                    }
                case OperationType.COPY:
                    {
                        ret = CopyElement(ID, Node);
                        break;
                    }
                case OperationType.COMMIT:
                    {
                        ret = Commit(ID);
                        // Setting ID to 0 makes the ID > 0 tests below skip LogError and
                        // KeysToCommit for COMMIT nodes, since Commit has already logged its own
                        // failure.
                        ID = 0;
                        break;
                    }
            }

            // A failed step logs an error and removes its whole task, so the task's remaining
            // steps and its commit never run.
            if (ret.Result == false && ID > 0 && Node.Operation != OperationType.COMMIT)
            {
                LogError(ID);
                ServerTask taskToDel = Operations[ID].Task;
                DeleteTask(taskToDel);
            }
            else
            {
                if (ret.Result == true && ID > 0 && Node.Operation != OperationType.COMMIT && Node.Operation != OperationType.DOWNLOAD)
                {
                    // Successful steps wait in KeysToCommit until the task's next COMMIT node
                    // sends them.
                    task.KeysToCommit.Add(ID);
                }

                // Downloads have no commit, so their task is removed as soon as the download
                // succeeds.
                if (ret.Result == true && Node.Operation == OperationType.DOWNLOAD)
                {
                    DeleteTask(task);
                }

                if (ret.Result == false)
                {
                    task.KeysInError.Add(ID);
                }
            }

            // Keeps the merged proof on the node; it is null for downloads and for steps without a
            // first skip list.
            Node.FinalSkipList = ret.Data;

            return ret;
        }

        /// <summary>
        /// Commits a single claimed, unprocessed step by itself, outside the batched COMMIT nodes.
        /// It changes no node flags or task counters, and it refreshes the file list only when the
        /// commit succeeds.
        /// </summary>
        public IBLResult CommitOperation(int ID)
        {
            QueuedOperationNode Node = null;
            lock (_MyLock)
            {
                var element = Operations[ID];
                if (element.IsProcessed == false && element.IsLocked == true)
                {
                    Node = element;
                }
            }

            if (Node == null)
            {
                return new BLResult() { Result = false };
            }

            BLResult ret = new BLResult();

            string frombasis = BLManager.Instance.CurrentBasis;
            IRequestCommitParams data = new RequestCommitParams();
            data.achieved_operations = new List<int>();
            data.achieved_operations.Add(ID);
            data.from_basis = frombasis;

            var ret2 = BLManager.Instance.RequestCommit(data);

            ret.Result = ret2.Result;
            if (ret.Result == true)
            {
                BLManager.Instance.UpdateFileList();
            }

            return ret;
        }

        /// <summary>
        /// Builds a ServerTask, registers it and expands it into nodes by type. Every type except
        /// DOWNLOAD ends with at least one COMMIT node.
        /// </summary>
        public void EnqueueServerTask(string path, byte[] file, ServerTaskType type, string headerprefix, string pairedpathname = null, string etag = null, byte[] DEK = null, byte[] IV = null)
        {
            Task.Delay(TimeSpan.FromMilliseconds(1));

            if (_ErrorOccurred == true)
            {
                ClearQueues();
                return;
            }

            // Each task starts its own batch count, so folder commit boundaries are counted from
            // this task's first step.
            _commitcounter = 0;

            ServerTask task = new ServerTask();
            task.Path = path;
            task.Type = type;
            task.OperationTotal = 0;
            task.ProcessedOperations = 0;

            lock (_MyLock)
            {
                Tasks.Add(task);
            }

            switch (type)
            {
                #region NEW FILE
                case ServerTaskType.NEW:
                    {
                        // Folders get no header prefix or keys; files pass headerprefix, DEK and
                        // IV through to the upload headers in ProcessNewFile.
                        task.OperationTotal = 1;
                        if (IsFolder(path) == true)
                        {
                            EnqueueOperation(path, file, OperationType.NEWFILE, "", null, null, task, null);
                        }
                        else
                        {
                            EnqueueOperation(path, file, OperationType.NEWFILE, headerprefix, null, null, task, DEK, IV); //Carico il file
                        }
                        AddCommit(task);
                        break;
                    }
                #endregion
                #region DOWNLOAD FILE
                case ServerTaskType.DOWNLOAD:
                    {
                        task.OperationTotal = 1;
                        // For a download, pairedpathname is the local file that ProcessDownload
                        // writes to.
                        EnqueueOperation(path, file, OperationType.DOWNLOAD, "", pairedpathname, null, task, null); //Scarico il file
                        break;
                    }
                #endregion
                #region DELETE FILE
                case ServerTaskType.DELETE:
                    {
                        if (IsFolder(path) == true)
                        {
                            // OperationTotal starts at 0 here and is built up by RecursiveDelete
                            // as it queues each delete.
                            RecursiveDelete(BLManager.Instance.CurrentFiles, path, task);
                        }
                        else
                        {
                            task.OperationTotal = 1;
                            EnqueueOperation(path, file, OperationType.DELETE, "", null, null, task, null);
                            AddCommit(task);
                        }
                        break;
                    }

                #endregion
                #region MOVE
                case ServerTaskType.MOVE:
                    {
                        if (IsFolder(path) == true)
                        {
                            // For a folder, pairedpathname is the new base path. For a file, it is
                            // the COPY destination and path becomes the copy source.
                            RecursiveMove(BLManager.Instance.CurrentFiles, path, pairedpathname, task);
                        }
                        else
                        {
                            task.OperationTotal = 2;
                            // A file move is a COPY to the new key followed by a DELETE of the old
                            // key, both sent in one commit.
                            EnqueueOperation(pairedpathname, file, OperationType.COPY, "", path, etag, task, null);
                            EnqueueOperation(path, file, OperationType.DELETE, "", null, null, task, null);
                            AddCommit(task);
                        }
                        break;
                    }
                #endregion
                #region RENAME
                case ServerTaskType.RENAME:
                    {
                        if (IsFolder(path) == true)
                        {
                            //Nothing. The move function will do everything
                            RecursiveMove(BLManager.Instance.CurrentFiles, path, pairedpathname, task);
                        }
                        else
                        {
                            // Same COPY-then-DELETE pair as MOVE; only the task type differs,
                            // which changes the error and locked-state messages.
                            task.OperationTotal = 2;
                            EnqueueOperation(pairedpathname, file, OperationType.COPY, "", path, etag, task, null);
                            EnqueueOperation(path, file, OperationType.DELETE, "", null, null, task, null);
                            AddCommit(task);
                        }
                        break;
                    }
                    #endregion
            }

        }


        // *******************
        // ** PUBLIC FUNCTIONS
        // *******************

        /// <summary>
        /// Gets an updates list of elements in a locked state
        /// </summary>
        /// <returns>Locked file list</returns>
        public Dictionary<string, LockedReason> GetLockedFileList()
        {
            // Reports every path that still has a queued node, once per path, using the task type
            // of the first node found in the dictionary's enumeration order.
            Dictionary<string, LockedReason> ret = new Dictionary<string, LockedReason>();
            lock (_MyLock)
            {
                foreach (var element in Operations)
                {
                    string mess = "";
                    switch (element.Value.Task.Type)
                    {
                        case ServerTaskType.DELETE:
                            {
                                mess = "Eliminazione in corso...";
                                break;
                            }
                        case ServerTaskType.DOWNLOAD:
                            {
                                mess = "Download in corso...";
                                break;
                            }
                        case ServerTaskType.NEW:
                            {
                                mess = "Caricamento in corso...";
                                break;
                            }
                        case ServerTaskType.MOVE:
                            {
                                mess = "Spostamento in corso...";
                                break;
                            }
                        case ServerTaskType.RENAME:
                            {
                                mess = "Aggiornamento nome in corso...";
                                break;
                            }
                    }

                    // A later node on the same path, such as a copy source queued after its
                    // destination, does not replace the first reason.
                    if (ret.ContainsKey(element.Value.Path) == false)
                    {
                        LockedReason Reason = new LockedReason();
                        Reason.Message = mess;
                        Reason.Type = element.Value.Task.Type;
                        ret.Add(element.Value.Path, Reason);
                    }
                }
            }

            return ret;
        }

        public bool IsPathValid(string path)
        {
            // Returns false as soon as any blacklist rule matches; with no blacklist loaded, every
            // path is valid. contains is a substring test, and endswith and extensions are suffix
            // tests.
            bool ret = true;
            var black = BLManager.Instance.BlackList;
            if (black != null)
            {
                foreach (var element in black.contains)
                {
                    if (path.Contains(element))
                    {
                        return false;
                    }
                }

                foreach (var element in black.endswith)
                {
                    if (path.EndsWith(element))
                    {
                        return false;
                    }
                }

                foreach (var element in black.extensions)
                {
                    if (path.EndsWith(element))
                    {
                        return false;
                    }
                }

                foreach (var element in black.file_patterns)
                {
                    // file_patterns and folders use '*' wildcards that must match the whole path:
                    // '*.tmp' matches 'a/b.tmp' but not 'a/b.tmp/c'.
                    Regex regex = new Regex(WildcardToRegex(element));
                    if (regex.Match(path).Success)
                    {
                        return false;
                    }
                }

                foreach (var element in black.folders)
                {
                    Regex regex = new Regex(WildcardToRegex(element));
                    if (regex.Match(path).Success)
                    {
                        return false;
                    }
                }
            }

            return ret;
        }

        //Operations that have to be performed by the users

        public void DownloadFile(string object_key, string path)
        {
            // object_key is the remote key and path is the local destination. When GetEzPersonal
            // reports false, nothing is queued and only _ErrorOccurred is set.
            if (BLManager.Instance.GetEzPersonal().Result == true)
            {
                EnqueueServerTask(object_key, null, ServerTaskType.DOWNLOAD, "", path, "");
            }
            else
            {
                _ErrorOccurred = true;
            }
        }

        public void UploadFile(string object_key, byte[] filedata)
        {
            PutElement(object_key, filedata);
        }

        public void CreateFolder(string object_key)
        {
            // The folder is uploaded as an empty body; the key must end with '/' for IsFolder to
            // treat it as a folder.
            PutElement(object_key, new byte[0]);
        }

        public void DeleteElement(string object_key)
        {
            EnqueueServerTask(object_key, null, ServerTaskType.DELETE, "", "", "");
        }

        public void RenameElement(string object_key, string newpathname, string etag)
        {
            // Rename and move differ only in the task type they queue.
            EnqueueServerTask(object_key, null, ServerTaskType.RENAME, "", newpathname, etag);
        }

        public void MoveElement(string object_key, string newpathname, string etag)
        {
            EnqueueServerTask(object_key, null, ServerTaskType.MOVE, "", newpathname, etag);
        }
        //------------------------------------------------------

        public void ProcessQueue()
        {
            // Drains the queue on the calling thread. Errors and _ErrorOccurred are reset first,
            // so they describe only this run.
            lock (_ProcessQueueLock)
            {
                Errors.Clear();
                _ErrorOccurred = false;

                bool Process = false;
                lock (_ProcessLock)
                {
                    if (_IsProcessing == false)
                    {
                        _IsProcessing = true;
                        Process = true;
                    }

                }

                if (Process == false)
                    return;

                try
                {
                    int? ID = PopID();
                    // PopID is re-evaluated each pass, so steps enqueued while the loop runs are
                    // also processed.
                    while (ID != null)
                    {
                        if (_ErrorOccurred == true)
                        {
                            ClearQueues();
                            break;
                        }

                        ProcessOperation((int)ID);

                        ID = PopID();
                    }
                }
                catch (Exception ex)
                {
                    // Any exception drops all pending work and keeps only its message in Errors.
                    ClearQueues();
                    Errors.Add(ex.Message);
                }

                // Reached after both normal completion and a caught exception, so a later call can
                // process again.
                lock (_ProcessLock)
                {
                    _IsProcessing = false;
                }
            }
        }

        /// <summary>
        /// Drops every task and node, including the one currently being processed.
        /// </summary>
        public void ClearQueues()
        {
            lock (_MyLock)
            {
                Operations.Clear();
                Tasks.Clear();
            }
        }
    }
}
