public static class WindowsQrFilePicker
{
    // Returns the chosen image path, or null when the player cancels the dialog.
    public static string Open()
    {
        OpenFileName ofn = new OpenFileName();
        ofn.filter = "Login QR image (*.png;*.jpg;*.jpeg)\0*.png;*.jpg;*.jpeg\0";
        ofn.title = "Select Login QR screenshot";

        if (!Comdlg32.GetOpenFileName(ofn))
        {
            return null;
        }

        return ofn.file;
    }
}
