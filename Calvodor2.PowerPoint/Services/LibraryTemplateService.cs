/*
 * Moves slide templates between PowerPoint and remote storage in both directions. DownloadTemplate
 * gets a file over HTTP through DownloadTemplateFile, opens it without a window, copies all its
 * slides and pastes them into the active presentation with source formatting. UploadTemplate first
 * calls SaveTemplateAndImagesToLocal, which saves a copy of the active presentation, removes every
 * slide that was not selected and exports the rest as JPG images. It then uploads the images and
 * the pptx to S3 under a date and time folder and posts the resulting URLs to the web view.
 * Downloads and uploads share the single local file from Utility.GetTemplatePresentationPath, and
 * downloads reuse one HttpClient created with the service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using Calvodor2.Logging;
using Microsoft.Office.Core;
using Calvodor2.PowerPoint.Services.Interfaces;
using CalvoDor2.Controls.Services.Interfaces;
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.Helpers;
using CalvoDor2.Core.Model;
using CalvoDor2.Core.Services.Interfaces;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Threading;
using Newtonsoft.Json.Linq;
using Microsoft.Office.Interop.PowerPoint;
using Slide = Microsoft.Office.Interop.PowerPoint.Slide;
using Calvodor2.PowerPoint.Helpers;
using CalvoDor2.Controls.Helpers;

namespace Calvodor2.PowerPoint.Services
{
    internal class LibraryTemplateService : ILibraryTemplateService
    {
        #region Variables

        private readonly ICalvoDorService _calvoDorService;
        private readonly IMessageBoxService _messageBoxService;

        /// <summary>
        /// Created once in the constructor and reused for every download, not made per call.
        /// </summary>
        private HttpClient _client;

        #endregion

        #region Constructor
        
        public LibraryTemplateService(ICalvoDorService calvoDorService,
            IMessageBoxService messageBoxService)
        {
            LogService.LogDebug("Ctor: ExportPdfService()");
            _calvoDorService = calvoDorService;
            _messageBoxService = messageBoxService;
            _client = new HttpClient();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Download Template from Server, open it in powerpoint and copy appended to current slide
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public async Task DownloadTemplate(string url)
        {
            // A null path means the download failed or was cancelled, and the whole import is then
            // skipped.
            var path = await DownloadTemplateFile(url);

            if (!string.IsNullOrEmpty(path))
            {
                var application = Globals.ThisAddIn.Application;
                var presentation = application.ActivePresentation;

                // The arguments are ReadOnly, Untitled and WithWindow, all false, so the template
                // opens as a normal file with no visible window.
                var template = application.Presentations.Open(path, MsoTriState.msoFalse, MsoTriState.msoFalse, MsoTriState.msoFalse);

                try
                {
                    LogService.LogDebug("Copying slides from template");
                    // Puts every slide of the template on the clipboard, which the paste below
                    // reads.
                    template.Slides.Range().Copy();

                    // Give clipboard time to fully prepare
                    await Task.Delay(200);

                    // Use safe execution for paste operation
                    var pasteSuccess = ComSafeExecutor.Execute(
                        operation: () =>
                        {
                            // Dont remove this method to append slides
                            presentation.Application.CommandBars.ExecuteMso("PasteSourceFormatting");
                            return true;
                        },
                        fallback: () => false,
                        context: "LibraryTemplateService.DownloadTemplate.ExecuteMsoPasteSourceFormatting",
                        maxRetries: 1,
                        retryDelayMs: 200,
                        validation: () => presentation?.Application?.CommandBars != null);
                    
                    // A failed paste is only logged, and the template is still closed on the next
                    // line.
                    if (!pasteSuccess)
                    {
                        LogService.LogWarning("Failed to paste template with source formatting, continuing without formatting");
                    }

                    // Only the presentation is closed; the downloaded file stays at its path until
                    // the next download overwrites it.
                    template.Close();
                }
                catch(Exception ex)
                {
                    LogService.LogDebug(ex.ToString());
                    //Occurs error when no slide is selected and no slide is available
                    try
                    {
                        template.Close();
                        await Task.Delay(100); // Give time to close

                        // The last argument is WithWindow true, so the template reopens in a
                        // visible window and no further copy is attempted.
                        template = application.Presentations.Open(path, MsoTriState.msoFalse, MsoTriState.msoFalse, MsoTriState.msoTrue);
                    }
                    catch (Exception ex1)
                    {
                        LogService.LogDebug(ex1.ToString());
                    }
                    
                    
                }
            }
        }
        

        /// <summary>
        /// Downloads the Template file from server
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public async Task<string> DownloadTemplateFile(string url)
        {
            // Every download writes to this one path, and File.Create truncates any earlier file
            // there.
            var path = Utility.GetTemplatePresentationPath();

            try
            {
                using (HttpResponseMessage response =
                    await _client.GetAsync(url))
                {
                    // A non-success status throws HttpRequestException, which the general handler
                    // logs as an error before null is returned.
                    response.EnsureSuccessStatusCode();
                    using (Stream remoteStream = await response.Content.ReadAsStreamAsync())
                    using (Stream localFile = File.Create(path))
                    {
                        await remoteStream.CopyToAsync(localFile);
                        // Returning inside the using blocks disposes both streams first, so the
                        // file is complete and closed when DownloadTemplate opens it.
                        return path;
                    }
                }
            }
            catch (TaskCanceledException se)
            {
                // Raised when the HttpClient timeout (100 seconds by default) expires or the
                // request is cancelled, and logged only at debug level.
                LogService.LogDebug(se.ToString());
                path = null;
            }
            catch (Exception e)
            {
                // Log the exception
                LogService.LogError($"Failed to download template file from Web!.", e, nameof(DownloadTemplateFile));
                path = null;
            }
            return path;
        }


        /// <summary>
        /// Upload template to aws cloud
        /// </summary>
        public async Task UploadTemplate(IShowWebViewService webviewService)
        {
            // When IsSuccess is false both paths are null, so the check below must run before any
            // file work.
            var saveTemplate = await SaveTemplateAndImagesToLocal();

            var templatePath = saveTemplate.TemplatePath;
            var slidesImagePath = saveTemplate.SlidesPath;

            if (!saveTemplate.IsSuccess)
            {
                return;
            }

            // The alert is marshalled to the UI thread, and execution goes on without waiting for
            // it.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                _messageBoxService.ShowAlert("Uploading...", AlertDialogIcon.Clock, PowerpointUtility.GetDocumentWindowHandler(""), false);
                
            });

            // Export names the images Slide1, Slide2 ... Slide10; ordering by name length and then
            // by name keeps the preview numbers in slide order.
            var filePaths = Directory.GetFiles(slidesImagePath).OrderBy(f => f.Length).ThenBy(f => f).ToList();
            // Resolved from the SimpleIoc container at call time instead of being injected through
            // the constructor.
            IAwsStorageService awsStorageService = SimpleIoc.Default.GetInstance<IAwsStorageService>();

            // Date and time are taken from one UtcNow reading. Together they name one folder per
            // upload, e.g. 20240101/093005.
            var now = DateTime.UtcNow;
            var folderNameDate = now.ToString("yyyyMMdd");
            var subFolderNameTime = now.ToString("HHmmss");
            var uploadTemplate = new UploadTemplate();
            int index = 1;
            foreach (var p in filePaths)
            {
                try
                {
                    // The "00" format pads the index to two digits, so index 3 gives
                    // preview-03.jpg, while an index of 100 or more gives three digits.
                    var key = $"{folderNameDate}/{subFolderNameTime}/preview-{$"{index:00}"}.jpg";
                    // The stored object key is the date and time key with a "cp-slideslib/"
                    // prefix, and the returned URL is kept in order.
                    var imgUrl = await awsStorageService.UploadToS3Bucket(p, "cp-slideslib/" + key);
                    uploadTemplate.ImageUrls.Add(imgUrl);
                    // The index advances only after a successful upload, so a failed image leaves
                    // no gap in the preview numbers.
                    index = index + 1;
                }
                catch (Exception e)
                {
                    // A failed image is logged and skipped, and the loop goes on with the rest.
                    LogService.LogDebug(e.ToString());
                }
            }

            try
            {
                var key2 = $"{folderNameDate}/{subFolderNameTime}/template.pptx";
                // If this upload fails, PptUrl stays unset: the user is told and no success
                // payload is sent.
                var templateFileUrl = await awsStorageService.UploadToS3Bucket(templatePath, "cp-slideslib/" + key2);
                uploadTemplate.PptUrl = templateFileUrl;
            }
            catch (Exception e)
            {
                LogService.LogError("Failed to upload the template file.", e, nameof(UploadTemplate));
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    _messageBoxService.CloseAlert();
                    _messageBoxService.ShowAlert(TranslationHelper.Translate("Failed to upload template"), AlertDialogIcon.Error, PowerpointUtility.GetDocumentWindowHandler(""), true);
                });
            }
            

            // The payload is sent only when the pptx upload succeeded; ImageUrls may still hold
            // fewer images than slides, or none.
            if (uploadTemplate.PptUrl != null)
            {
                //Send Response
                var response = new RootPayload()
                {
                    Type = PayloadStatus.UploadTemplateSuccess,
                    Data = ActivityManager.Instance.ToJson(uploadTemplate)
                };

                //Send Response to server
                webviewService.PostWebMessage(response, false);
            }

            //Delete Directory
            try
            {
                // The local template and images are removed once the uploads are done. Any
                // failure here is ignored, and files left behind are overwritten by the next save
                // to the same paths.
                Directory.Delete(slidesImagePath, true);
                File.Delete(templatePath);
            }
            catch (Exception)
            {
                // ignored
            }
        }


        /// <summary>
        /// Saves the Template to the including the images to the local path in both formats (pptx, jpg)
        /// </summary>
        /// <returns></returns>
        private async Task<(string TemplatePath, string SlidesPath, bool IsSuccess)> SaveTemplateAndImagesToLocal()
        {
            var application = Globals.ThisAddIn.Application;
            // This is the same local path that DownloadTemplateFile writes to.
            var path = Utility.GetTemplatePresentationPath();

            // With nothing selected, the user is alerted and the tuple returns IsSuccess false,
            // which UploadTemplate checks before uploading.
            if (PowerpointUtility.GetSelectSlidesCount() == 0)
            {
                // Both a plain MessageBox and the service alert are shown before the failure tuple
                // is returned.
                MessageBox.Show("Please select slides first");
                _messageBoxService.ShowAlert("lease select slides first.", AlertDialogIcon.Warning, PowerpointUtility.GetDocumentWindowHandler(""), false);
                return (null, null, false);
            }

            // Returns null when the validation finds no selection or the SlideRange access fails.
            var slideRange = ComSafeExecutor.Execute(
                operation: () => application.ActiveWindow.Selection.SlideRange,
                fallback: () => null,
                context: "LibraryTemplateService.SaveTemplateAndImagesToLocal.GetSlideRange",
                validation: () => application?.ActiveWindow?.Selection != null
            );

            if (slideRange == null)
            {
                LogService.LogError("Unable to access selected slide range for template creation", 
                    new InvalidOperationException("SlideRange is null"), 
                    nameof(SaveTemplateAndImagesToLocal));
                return (null, null, false);
            }
            // SlideID values are saved in the file, so the copy opened below has the same IDs and
            // the selected slides can be matched there.
            var slidesId = new List<int>();

            foreach (Slide slide1 in slideRange)
            {
                slidesId.Add(slide1.SlideID);
            }


            // Save without Macro everything else removes the embedded macros
            var saveSuccess = ComSafeExecutor.Execute(
                operation: () =>
                {
                    // SaveCopyAs writes the copy to the template path in the default format and
                    // leaves the active presentation's own file as it is.
                    application.ActivePresentation.SaveCopyAs(path, PpSaveAsFileType.ppSaveAsDefault);
                    return true;
                },
                fallback: () => false,
                context: "LibraryTemplateService.SaveTemplateAndImagesToLocal.SaveCopyAs",
                validation: () => application?.ActivePresentation != null
            );

            if (!saveSuccess)
            {
                LogService.LogError("Failed to save presentation copy as template", 
                    new InvalidOperationException("SaveCopyAs failed"), 
                    nameof(SaveTemplateAndImagesToLocal));
                return (null, null, false);
            }

            // Opens the copy without a window so the selected slides can be kept and the rest
            // removed.
            var template = application.Presentations.Open(path, Microsoft.Office.Core.MsoTriState.msoFalse,
                Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse);


            // Walking backwards keeps the indexes of unvisited slides stable while slides are
            // deleted. With five slides and 2 and 4 selected, it deletes 5, keeps 4, deletes 3,
            // keeps 2, deletes 1.
            for (int i = template.Slides.Count; i >= 1; i--)
            {
                var slide = ComSafeExecutor.Execute(
                    operation: () => template.Slides[i],
                    fallback: () => null,
                    context: $"LibraryTemplateService.SaveTemplateAndImagesToLocal.GetSlide_{i}",
                    validation: () => template?.Slides != null && i <= template.Slides.Count
                );
                
                // A slide that could not be read is left in place, since only a non-null slide is
                // checked against the selected IDs.
                if (slide != null && !slidesId.Contains(slide.SlideID))
                {
                    var deleteSuccess = ComSafeExecutor.Execute(
                        operation: () =>
                        {
                            slide.Delete();
                            return true;
                        },
                        fallback: () => false,
                        context: $"LibraryTemplateService.SaveTemplateAndImagesToLocal.DeleteSlide_{i}"
                    );
                    
                    if (!deleteSuccess)
                    {
                        // A slide that fails to delete stays in the template, so it is also
                        // exported and uploaded.
                        LogService.LogWarning($"Failed to delete slide {i} from template");
                    }
                }
            }

            // The export writes its slide images into this folder, and UploadTemplate later reads
            // and deletes it.
            var slidesPathFile = Utility.GetTemplateSlidesFolder();
            try
            {
                // Writes one JPG for each slide still left in the template.
                template.Export(slidesPathFile, "jpg");

                // Saves the deletions to the file at path, so the uploaded pptx holds only the
                // selected slides.
                template.Save();
            }
            finally
            {
                // The finally block closes the template even if Export or Save throws, and the
                // exception then passes to UploadTemplate, which does not catch it.
                template.Close();
            }
            // Returns the pptx path and the image folder, which UploadTemplate uploads and then
            // deletes.
            return (path, slidesPathFile, true);
        }

        #endregion

    }
}
