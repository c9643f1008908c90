using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Dorrovan.SDK2;
using MetaOCRSet;
using ZXing;
using ZXing.QrCode;

namespace Main
{
    /// <summary>
    /// OCR…: the OCR-rule dialog on the device's OTS rule, its delegates joined to the connected
    /// InfoSystem (commands, last image), a QR code for the barcode copy, message boxes and the log.
    /// </summary>
    public partial class MainForm
    {
        partial void InitOcr()
        {
            AddButton("OCR…", (s, e) => OpenOcr());
        }

        private void OpenOcr()
        {
            if (info == null)
            {
                Log("OCR: connect to a device first");
                return;
            }
            using (var dialog = CreateOcrDialog(info, Log))
                dialog.ShowDialog(this);
        }

        /// <summary>
        /// The dialog on the rule the device returns for OTS Get (else "OCR&amp;END") and its image
        /// size, its delegates joined to <paramref name="device"/> and <paramref name="log"/>.
        /// </summary>
        public static MetaOcrSet CreateOcrDialog(InfoSystem device, Action<string> log)
        {
            CommandResponse rule = device.SendCommand("OTS", CommandTypes.Get);
            var dialog = new MetaOcrSet(rule.IsSuccess && rule.Value.Length > 0 ? rule.Value : "OCR&END", device.Name, "zh");
            dialog.SetImageSize(device.ImageSize.Width, device.ImageSize.Height);
            dialog.SendAndReceive = (string cmd, string value, string type, ref string answer) =>
            {
                CommandResponse response = device.SendCommand(cmd, value, (CommandTypes)Enum.Parse(typeof(CommandTypes), type));
                answer = response.Value;
                log($"OCR {type} {cmd}: result {response.Result} {response.Value}");
                return response.IsSuccess;
            };
            dialog.ImageGet = (out Bitmap image, int type) =>
            {
                ImageResponse response = device.GetLastImage();
                image = response.Result > 0 ? new Bitmap(response.StreamImage) : null;
                return image != null;
            };
            dialog.BarcodeGet = (stream, cmd) => new BarcodeWriter
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new QrCodeEncodingOptions { Width = 400, Height = 400, Margin = 2 }
            }.Write(new StreamReader(stream).ReadToEnd());
            dialog.ShowMsgBox = (text, caption) => MessageBox.Show(dialog, text, caption);
            dialog.DValueChanged = (cmd, value) => log($"OCR {cmd} = {value}");
            dialog.LogInfo = (text, type) => log("OCR: " + text);
            dialog.OcrDebug = type => log($"OCR debug {type}");
            return dialog;
        }
    }
}
