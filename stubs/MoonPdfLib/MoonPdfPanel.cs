// Stand-in for the MoonPdfLib PDF renderer: PdfPig counts the pages and gives their sizes; pages are not drawn,
// each shows as a blank sheet of its size with its number.
namespace MoonPdfLib {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using MoonPdfLib.MuPdf;
    using UglyToad.PdfPig;

    public enum ViewType {
        SinglePage,
        OneColumn
    }

    public enum PageRowDisplayType {
        ConstantHeight,
        ContinuousPageRows
    }

    public struct PageRowBound {
        public PageRowBound(Size size, double verticalOffset, double horizontalOffset) {
            Size = size;
            VerticalOffset = verticalOffset;
            HorizontalOffset = horizontalOffset;
        }

        public Size Size { get; }

        public double VerticalOffset { get; }

        public double HorizontalOffset { get; }
    }

    public class PdfImage {
        public ImageSource ImageSource { get; set; }

        // Shown above the page image in its row.
        public UIElement Display { get; set; }
    }

    public class MoonPdfPanel : UserControl {
        private const double PageWidth = 595, MinZoom = 0.15, MaxZoom = 6;
        private readonly ScrollViewer _scrollViewer = new ScrollViewer {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };
        private readonly StackPanel _rows = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
        private double[] _rowTops = new double[0];
        private Size[] _pageSizes = new Size[0];
        private int _currentPage = 1;
        private Thickness _pageMargin = new Thickness(0, 2, 4, 2);
        private ViewType _viewType;
        private Func<PageRowBound[], ViewType, PageRowBound[]> _updatePageRowBounds;
        private Action<PdfImage, int> _pageUpdate;

        public MoonPdfPanel() {
            _scrollViewer.Content = _rows;
            _scrollViewer.ScrollChanged += OnScrollChanged;
            Content = _scrollViewer;
        }

        public event EventHandler PdfLoaded;

        public FileSource CurrentSource { get; private set; }

        public int TotalPages { get; private set; }

        public double CurrentZoom { get; private set; } = 1;

        public double ZoomStep { get; set; } = 0.25;

        public PageRowDisplayType PageRowDisplay { get; set; } = PageRowDisplayType.ContinuousPageRows;

        public Thickness PageMargin {
            get => _pageMargin;
            set { _pageMargin = value; LayoutRows(); }
        }

        public ViewType ViewType {
            get => _viewType;
            set { _viewType = value; LayoutRows(); }
        }

        public Func<PageRowBound[], ViewType, PageRowBound[]> UpdatePageRowBoundsDelegate {
            get => _updatePageRowBounds;
            set { _updatePageRowBounds = value; LayoutRows(); }
        }

        public Action<PdfImage, int> PageUpdateDelegate {
            get => _pageUpdate;
            set { _pageUpdate = value; LayoutRows(); }
        }

        public void OpenFile(string pdfFilename) {
            using (var document = PdfDocument.Open(pdfFilename))
                _pageSizes = document.GetPages().Select(page => new Size(page.Width, page.Height)).ToArray();
            TotalPages = _pageSizes.Length;
            CurrentSource = new FileSource(pdfFilename);
            Content = _scrollViewer;
            _currentPage = 1;
            LayoutRows();
            PdfLoaded?.Invoke(this, EventArgs.Empty);
        }

        public int GetCurrentPageNumber() => _currentPage;

        public void GotoPage(int pageNumber) {
            if (TotalPages == 0) return;
            _currentPage = Math.Max(1, Math.Min(pageNumber, TotalPages));
            _scrollViewer.ScrollToVerticalOffset(_rowTops[_currentPage - 1]);
        }

        public void GotoNextPage() => GotoPage(_currentPage + 1);

        public void GotoPreviousPage() => GotoPage(_currentPage - 1);

        public void GotoFirstPage() => GotoPage(1);

        public void GotoLastPage() => GotoPage(TotalPages);

        public void ZoomIn() => Zoom(CurrentZoom + ZoomStep);

        public void ZoomOut() => Zoom(CurrentZoom - ZoomStep);

        public void ZoomToWidth() {
            var width = _scrollViewer.ViewportWidth > 0 ? _scrollViewer.ViewportWidth : ActualWidth;
            if (width > 0)
                Zoom((width - PageMargin.Left - PageMargin.Right) / _pageSizes.Select(size => size.Width).DefaultIfEmpty(PageWidth).Max());
        }

        private void Zoom(double zoom) {
            CurrentZoom = Math.Max(MinZoom, Math.Min(zoom, MaxZoom));
            LayoutRows();
        }

        private void LayoutRows() {
            _rows.Children.Clear();
            _rowTops = new double[0];
            if (CurrentSource == null) return;
            var sizes = _pageSizes.Select(size => new Size(Math.Round(size.Width * CurrentZoom), Math.Round(size.Height * CurrentZoom))).ToArray();
            var sheets = new Dictionary<Size, BitmapSource>();
            foreach (var size in sizes.Distinct()) {
                int width = (int)size.Width, height = (int)size.Height, stride = (width + 7) / 8;
                sheets[size] = BitmapSource.Create(width, height, 96, 96, PixelFormats.BlackWhite, null,
                    Enumerable.Repeat((byte)0xFF, stride * height).ToArray(), stride);
            }
            var bounds = sizes.Select(size => new PageRowBound(size,
                PageMargin.Top + PageMargin.Bottom, PageMargin.Left + PageMargin.Right)).ToArray();
            bounds = UpdatePageRowBoundsDelegate?.Invoke(bounds, ViewType) ?? bounds;
            _rowTops = new double[TotalPages];
            double top = 0;
            for (var i = 0; i < TotalPages; i++) {
                var page = new PdfImage { ImageSource = sheets[sizes[i]] };
                PageUpdateDelegate?.Invoke(page, i);
                var bound = bounds[i];
                var row = new StackPanel {
                    Width = bound.Size.Width,
                    Height = bound.Size.Height,
                    Margin = new Thickness(bound.HorizontalOffset / 2, bound.VerticalOffset / 2, bound.HorizontalOffset / 2, bound.VerticalOffset / 2)
                };
                if (page.Display != null)
                    row.Children.Add(page.Display);
                row.Children.Add(new Grid {
                    Children = {
                        new Image { Source = page.ImageSource },
                        new TextBlock {
                            Text = (i + 1).ToString(),
                            FontSize = 48 * CurrentZoom,
                            Foreground = Brushes.LightGray,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center
                        }
                    }
                });
                _rows.Children.Add(row);
                _rowTops[i] = top;
                top += bound.Size.Height + bound.VerticalOffset;
            }
            if (TotalPages > 0)
                _scrollViewer.ScrollToVerticalOffset(_rowTops[_currentPage - 1]);
        }

        // The current page follows scrolling, except while its row is still at the top or, at the end, below it.
        private void OnScrollChanged(object sender, ScrollChangedEventArgs e) {
            if (e.OriginalSource != _scrollViewer || e.VerticalChange == 0 || _rowTops.Length == 0) return;
            var offset = _scrollViewer.VerticalOffset;
            var currentTop = _rowTops[_currentPage - 1];
            if (Math.Abs(offset - currentTop) < 1 || offset >= _scrollViewer.ScrollableHeight && currentTop > offset) return;
            _currentPage = Array.FindLastIndex(_rowTops, rowTop => rowTop <= offset + 1) + 1;
        }
    }
}

namespace MoonPdfLib.MuPdf {
    public class FileSource {
        public FileSource(string filename) {
            Filename = filename;
        }

        public string Filename { get; }
    }
}
