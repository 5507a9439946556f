/*
 * Checks the client-side file-list rules on a FileListResult built in memory from bare keys, with
 * no service involved. It covers level filtering and ordering, whole-key lookup and removal, and
 * the upload MIME type taken from a path's extension.
 */
using System.Collections.Generic;
using System.Linq;
using SecureDrive.BL.Classes;
using SecureDrive.Model.FileList;
using Xunit;

namespace SecureDrive.Tests
{
    public class FileListRulesTests
    {
        /// <summary>
        /// Entries carry only a key and a fixed etag, so each result depends on the key strings
        /// alone.
        /// </summary>
        static FileListResult List(params string[] keys) =>
            new FileListResult { files_list = keys.Select(k => new File { key = k, etag = "e" }).ToList<File>() };

        [Fact]
        public void RootListsVaultFirstThenFoldersThenFilesOfThatLevelOnly()
        {
            var list = List("b.txt", "docs/", "docs/in.txt", "SecureVault/", "a/", "a/b/", "z.pdf");
            // At the root the vault folder comes first, then the other folders, then the files;
            // nested keys such as docs/in.txt and a/b/ are left out.
            Assert.Equal(new[] { "SecureVault/", "a/", "docs/", "b.txt", "z.pdf" }, list.FilterFile("").Select(f => f.key));
            // Under a/ only its direct child a/b/ is listed, not a/ itself.
            Assert.Equal(new[] { "a/b/" }, list.FilterFile("a/").Select(f => f.key));
            Assert.Equal(new[] { "docs/in.txt" }, list.FilterFile("docs/").Select(f => f.key));
        }

        [Fact]
        public void ExistsAndRemoveMatchTheWholeKey()
        {
            var list = List("docs/", "docs/in.txt");
            Assert.True(list.Exists("docs/in.txt"));
            // docs without its trailing slash is not found although docs/ exists, so lookup
            // compares the whole key.
            Assert.False(list.Exists("docs"));
            list.RemoveFile("docs/in.txt");
            Assert.False(list.Exists("docs/in.txt"));
            Assert.Null(list.GetFile("docs/in.txt"));
        }

        [Fact]
        public void UploadContentTypeFollowsTheExtensionInAnyCase()
        {
            string Mime(string path) => new QueuedOperationNode(null) { Path = path }.GetMimeType();
            Assert.Equal("text/css", Mime("web/stile.css"));
            Assert.Equal("video/mpeg", Mime("video/gita.mpg"));
            Assert.Equal("text/x-script.perl-module", Mime("src/Modulo.pm"));
            Assert.Equal("video/x-msvideo", Mime("video/film.avi"));
            // The upper-case .JPG checks that the extension is matched regardless of case.
            Assert.Equal("image/jpeg", Mime("foto/IMG_0001.JPG"));
        }
    }
}
