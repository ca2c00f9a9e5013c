/*
 * Wraps a picked FileResult and forwards its name, full path and content type through read-only
 * properties, with the file set once in the constructor.
 */
using Microsoft.Maui.Storage;

namespace ProjectStoryBinMaker.ViewModel.FileManager
{
    public class PickedFileViewModel
    {
        public FileResult? File { get; }
        
        // Helper properties to access the underlying FileResult properties
        public string? FileName => File.FileName;
        public string? FullPath => File.FullPath;
        public string? ContentType => File.ContentType;
        
        public PickedFileViewModel(FileResult? file)
        {
            File = file;
        }
    }
}
