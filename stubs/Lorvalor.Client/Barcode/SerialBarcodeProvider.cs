// Stand-in for the kiosk client framework's serial barcode reader (a device): nothing feeds this subject.
using System;
using System.Reactive.Subjects;

namespace Lorvalor.Client.Barcode.Reader
{
    public sealed class SerialBarcodeProvider
    {
        private readonly Subject<string> _barcodes = new Subject<string>();

        public static SerialBarcodeProvider Instance { get; } = new SerialBarcodeProvider();

        public IObservable<string> BarcodeReceived => _barcodes;
    }
}
