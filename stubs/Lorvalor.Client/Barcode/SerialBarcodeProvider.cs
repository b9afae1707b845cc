// Stand-in for the kiosk client framework's serial barcode reader (a device): each non-empty line of the host
// process's standard input is one scan, read on a background thread from the first subscription on.
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;

namespace Lorvalor.Client.Barcode.Reader
{
    public sealed class SerialBarcodeProvider
    {
        private readonly Subject<string> _barcodes = new Subject<string>();
        private Thread _reader;

        public static SerialBarcodeProvider Instance { get; } = new SerialBarcodeProvider();

        public IObservable<string> BarcodeReceived => Observable.Create<string>(observer =>
        {
            var subscription = _barcodes.Subscribe(observer);
            lock (_barcodes)
            {
                if (_reader == null)
                {
                    _reader = new Thread(ReadLines) { IsBackground = true, Name = "Serial barcode reader" };
                    _reader.Start();
                }
            }
            return subscription;
        });

        private void ReadLines()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                if (line.Length > 0)
                    _barcodes.OnNext(line);
        }
    }
}
