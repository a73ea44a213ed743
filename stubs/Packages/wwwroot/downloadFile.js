// Stand-in for the Blazor.DownloadFileFast package's script, which no registry here serves: saves the bytes
// (a Uint8Array from .NET) as a file named fileName.
export function downloadFile(fileName, bytes, contentType) {
    const url = URL.createObjectURL(new Blob([bytes], { type: contentType }));
    const link = document.createElement("a");
    link.href = url;
    link.download = fileName;
    document.body.appendChild(link);
    link.click();
    link.remove();
    // Released after the click has been handled, so the browser has the file first.
    setTimeout(() => URL.revokeObjectURL(url));
    return true;
}
