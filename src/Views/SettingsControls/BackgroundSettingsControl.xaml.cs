/*
 * Edits the blur-background and background-stretch settings and shows a live preview: a canvas
 * sized to the primary monitor's aspect ratio that holds the chosen static image, zoomed and
 * blurred, with a grid over it and the selected cell highlighted. LoadSettings copies AppSettings
 * into the controls, and ApplySettings writes them back, mapping the German combo labels to grid
 * codes such as "2x3". Change handlers are attached on the first Loaded; each one raises
 * SettingsChanged and then redraws. Redrawing removes the canvas's Lines, Rectangles and Images,
 * adds the image, and then draws the grid on top. A click on the canvas becomes a 1-based cell
 * index held in _selectedGridIndex.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using SlideImageShow.Models;

namespace SlideImageShow.Views.SettingsControls;

public partial class BackgroundSettingsControl : UserControl, ISettingsControl
{
    private Image? _previewImage;
    /// <summary>
    /// 1-based cell number in row-major order, so 1 is the top-left cell; subtract 1 before doing
    /// cell math.
    /// </summary>
    private int _selectedGridIndex = 1;
    /// <summary>
    /// Read once at construction, e.g. 1920 / 1080 ≈ 1.778; later screen changes are not picked up.
    /// </summary>
    private readonly double _monitorAspect;
    /// <summary>
    /// Loaded can fire again each time the control re-enters the visual tree; this flag keeps the
    /// handlers from being attached twice.
    /// </summary>
    private bool _eventsSubscribed;
    
    /// <summary>
    /// Carries no data; listeners are expected to read the current values through ApplySettings.
    /// </summary>
    public event Action? SettingsChanged;

    public BackgroundSettingsControl()
    {
        InitializeComponent();
        _monitorAspect = SystemParameters.PrimaryScreenWidth / SystemParameters.PrimaryScreenHeight;
        // The preview is sized and drawn on every Loaded, but subscriptions happen only the first
        // time.
        Loaded += (s, e) => {
             EnsurePreviewAspect();
             UpdateGridPreview();
             if (_eventsSubscribed) return;
             _eventsSubscribed = true;
             // Because subscribing waits for Loaded, values set by LoadSettings before the first
             // load raise no SettingsChanged.
             SubscribeToChangeEvents();
             SizeChanged += (_,_) => { EnsurePreviewAspect(); UpdateGridPreview(); };
             GridPreviewBorder.SizeChanged += (_,_) => { EnsurePreviewAspect(); UpdateGridPreview(); };
         };
    }

    /// <summary>
    /// Any BlurType other than "Current" selects Static, and any unknown BlurGridType becomes the
    /// 3x3 grid; the grid index is stored without a range check, and out-of-range values only lose
    /// their highlight.
    /// </summary>
    public void LoadSettings(AppSettings settings)
    {
        // Unschärfe - Bildquelle
        if (settings.BlurType == "Current")
            BlurCurrentRadio.IsChecked = true;
        else
            BlurStaticRadio.IsChecked = true;

        // Statischer Pfad
        BlurStaticPathText.Text = settings.BlurStaticPath;

        // Unschärfe - Stärke
        BlurStrengthSlider.Value = settings.BlurStrength;

        // Unschärfe - Vergrößerung
        BlurZoomSlider.Value = settings.BlurZoomPercent;

        // Bildaufteilungstyp
        var gridContent = settings.BlurGridType switch
        {
            "1x1" => "Ganzes Bild",
            "2x2" => "4 Teile",
            "2x3" => "6 Teile",
            _ => "3x3 Gitter"
        };
        var selectedItem = GridTypeCombo.Items.Cast<ComboBoxItem>()
            .FirstOrDefault(i => (string)i.Content == gridContent);
        // If no item's Content matches the label, the first combo item is selected.
        GridTypeCombo.SelectedItem = selectedItem ?? GridTypeCombo.Items[0];

        // Aktueller Gitterplatz
        _selectedGridIndex = settings.BlurGridSelection;

        // Hintergrund
        if (settings.BackgroundStretch == "Uniform")
            BackgroundFitRadio.IsChecked = true;
        else
            BackgroundFillRadio.IsChecked = true;

        // Update preview background to show actual Blur settings
        if (BlurStaticRadio.IsChecked == true && !string.IsNullOrEmpty(BlurStaticPathText.Text))
            UpdateGridPreviewBackground(BlurStaticPathText.Text);
        else
            UpdateGridPreviewBackground(null);
    }

    /// <summary>
    /// Slider values are truncated by the int cast, e.g. 12.7 becomes 12; with no combo selection
    /// the grid falls back to "3x3", and any stretch other than Fit is stored as "UniformToFill".
    /// </summary>
    public void ApplySettings(AppSettings settings)
    {
        // Unschärfe - Bildquelle
        settings.BlurType = BlurCurrentRadio.IsChecked == true ? "Current" : "Static";

        // Statischer Pfad
        settings.BlurStaticPath = BlurStaticPathText.Text;

        // Unschärfe - Stärke
        settings.BlurStrength = (int)BlurStrengthSlider.Value;

        // Unschärfe - Vergrößerung
        settings.BlurZoomPercent = (int)BlurZoomSlider.Value;

        // Bildaufteilungstyp
        var gridSelection = (GridTypeCombo.SelectedItem as ComboBoxItem)?.Content as string ?? "3x3 Gitter";
        // These labels must match the XAML items and the labels in LoadSettings and
        // GetGridRowsCols, or the mapping falls to the default case.
        settings.BlurGridType = gridSelection switch
        {
            "Ganzes Bild" => "1x1",
            "4 Teile" => "2x2",
            "6 Teile" => "2x3",
            _ => "3x3"
        };

        // Aktueller Gitterplatz
        settings.BlurGridSelection = _selectedGridIndex;

        // Hintergrund
        settings.BackgroundStretch = BackgroundFitRadio.IsChecked == true ? "Uniform" : "UniformToFill";
    }

    private void OnSettingsChanged()
    {
        SettingsChanged?.Invoke();
    }

    /// <summary>
    /// Blur source, strength, zoom and stretch changes redraw only the background, which redraws
    /// the grid itself; a grid-type change rebuilds the whole preview.
    /// </summary>
    private void SubscribeToChangeEvents()
    {
        // Unschärfe - Bildquelle
        BlurCurrentRadio.Checked += (s, e) => {
            OnSettingsChanged();
            EnsurePreviewAspect();
            UpdateGridPreviewBackground(null);
        };
        BlurStaticRadio.Checked += (s, e) => {
            OnSettingsChanged();
            EnsurePreviewAspect();
            UpdateGridPreviewBackground(BlurStaticPathText.Text);
        };

        BlurStrengthSlider.ValueChanged += (s, e) => {
            OnSettingsChanged();
            EnsurePreviewAspect();
            UpdateGridPreviewBackground(BlurStaticRadio.IsChecked == true ? BlurStaticPathText.Text : null);
        };
        BlurZoomSlider.ValueChanged += (s, e) => {
            OnSettingsChanged();
            EnsurePreviewAspect();
            UpdateGridPreviewBackground(BlurStaticRadio.IsChecked == true ? BlurStaticPathText.Text : null);
        };

        // Bildaufteilungstyp
        GridTypeCombo.SelectionChanged += (s, e) => {
            OnSettingsChanged();
            EnsurePreviewAspect();
            UpdateGridPreview();
        };

        // Hintergrund
        BackgroundFillRadio.Checked += (s, e) => {
            OnSettingsChanged();
            EnsurePreviewAspect();
            UpdateGridPreviewBackground(BlurStaticRadio.IsChecked == true ? BlurStaticPathText.Text : null);
        };
        BackgroundFitRadio.Checked += (s, e) => {
            OnSettingsChanged();
            EnsurePreviewAspect();
            UpdateGridPreviewBackground(BlurStaticRadio.IsChecked == true ? BlurStaticPathText.Text : null);
        };
    }

    /// <summary>
    /// Example: a border 400 wide with aspect 1.778 gets height 225, raised to MinHeight if that is
    /// larger; before layout ActualWidth is 0 and nothing changes.
    /// </summary>
    private void EnsurePreviewAspect()
    {
        // Respect monitor aspect: compute preview height from current border width
        if (GridPreviewBorder.ActualWidth <= 0) return;
        double width = GridPreviewBorder.ActualWidth;
        double height = Math.Max(GridPreviewBorder.MinHeight, width / _monitorAspect);
        GridPreviewBorder.Height = height;
        GridPreviewCanvas.Width = width;
        GridPreviewCanvas.Height = height;
    }

    /// <summary>
    /// Appends shapes without clearing the canvas, so callers must remove the old ones first.
    /// Example: 3x3 on 300×150 gives 100×50 cells, and index 5 maps to row 1, column 1 at (100,
    /// 50).
    /// </summary>
    private void DrawGridAndSelection()
    {
        if (GridPreviewCanvas.ActualWidth <= 0 || GridPreviewCanvas.ActualHeight <= 0) return;
        
        GetGridRowsCols(out int rows, out int cols);
        double w = GridPreviewCanvas.ActualWidth;
        double h = GridPreviewCanvas.ActualHeight;
        double cellW = w / Math.Max(1, cols);
        double cellH = h / Math.Max(1, rows);
        int totalCells = Math.Max(1, rows) * Math.Max(1, cols);

        // Highlight selected cell first (underneath lines)
        int selIdx = _selectedGridIndex - 1;
        // An out-of-range index is forced to the single cell in the 1x1 layout; in other layouts
        // no highlight is drawn.
        if (selIdx < 0 || selIdx >= totalCells)
        {
            // Fallback: for 1x1 use index 0
            if (rows == 1 && cols == 1) selIdx = 0;
        }
        if (selIdx >= 0 && selIdx < totalCells)
        {
            int selR = selIdx / Math.Max(1, cols);
            int selC = selIdx % Math.Max(1, cols);
            // Added before the lines so the lines stay visible over the orange fill.
            var highlight = new Rectangle
            {
                Width = cellW,
                Height = cellH,
                Fill = new SolidColorBrush(Color.FromArgb(64, 255, 165, 0)),
                Stroke = new SolidColorBrush(Color.FromRgb(255, 165, 0)),
                StrokeThickness = 2
            };
            Canvas.SetLeft(highlight, selC * cellW);
            Canvas.SetTop(highlight, selR * cellH);
            GridPreviewCanvas.Children.Add(highlight);
        }

        // Draw lines on top
        // Use slightly translucent white for better visibility over colored backgrounds
        var lineBrush = new SolidColorBrush(Color.FromArgb(180, 255, 255, 255));
        double lineThickness = 1.0; // keep 1 DIU, but pixel-align for sharpness
        // Vertical lines
        for (int c = 1; c < cols; c++)
        {
            // Lines are drawn only between columns, so 3 columns produce 2 vertical lines; the
            // canvas edges are covered by the outer border.
            double x = c * cellW;
            var line = new Line
            {
                X1 = x,
                Y1 = 0,
                X2 = x,
                Y2 = h,
                Stroke = lineBrush,
                StrokeThickness = lineThickness,
                SnapsToDevicePixels = true
            };
            GridPreviewCanvas.Children.Add(line);
        }

        // Horizontal lines
        for (int r = 1; r < rows; r++)
        {
            double y = r * cellH;
            var line = new Line
            {
                X1 = 0,
                Y1 = y,
                X2 = w,
                Y2 = y,
                Stroke = lineBrush,
                StrokeThickness = lineThickness,
                SnapsToDevicePixels = true
            };
            GridPreviewCanvas.Children.Add(line);
        }

        // Outer border (more visible contrast)
        var border = new Rectangle
        {
            Width = w,
            Height = h,
            Stroke = new SolidColorBrush(Color.FromArgb(200, 255, 255, 255)),
            StrokeThickness = 1,
            Fill = Brushes.Transparent
        };
        // The transparent fill sits above the image but, as the last child added, frames the whole
        // canvas.
        Canvas.SetLeft(border, 0);
        Canvas.SetTop(border, 0);
        GridPreviewCanvas.Children.Add(border);
    }

    /// <summary>
    /// Defaults to 1x1 when nothing is selected or the label is unknown.
    /// </summary>
    private void GetGridRowsCols(out int rows, out int cols)
    {
        rows = 1;
        cols = 1;
        if (GridTypeCombo.SelectedItem is ComboBoxItem item)
        {
            var text = item.Content as string;
            switch (text)
            {
                case "3x3 Gitter":
                    rows = 3; cols = 3; break;
                case "4 Teile":
                    rows = 2; cols = 2; break;
                case "6 Teile":
                    rows = 2; cols = 3; break;
                case "Ganzes Bild":
                    rows = 1; cols = 1; break;
            }
        }
    }

    /// <summary>
    /// Skips all work until layout has given the canvas a size, so calls made before the first
    /// measure draw nothing.
    /// </summary>
    private void UpdateGridPreview()
    {
        if (GridPreviewCanvas.ActualWidth <= 0 || GridPreviewCanvas.ActualHeight <= 0) return;
        // Remove old grid lines, highlight rectangles and the preview image
        var gridElements = GridPreviewCanvas.Children.OfType<UIElement>()
            .Where(el => el is Line || el is Rectangle || el is Image)
            .ToList();
        foreach (var el in gridElements)
            GridPreviewCanvas.Children.Remove(el);
        // Clear cached image reference; it's removed above
        _previewImage = null;

        // Set background color/image
        if (BlurStaticRadio.IsChecked == true && !string.IsNullOrEmpty(BlurStaticPathText.Text))
        {
            UpdateGridPreviewBackground(BlurStaticPathText.Text);
        }
        else
        {
            UpdateGridPreviewBackground(null);
        }

        // Draw grid lines
        DrawGridAndSelection();
    }

    /// <summary>
    /// A null or empty path gives a plain gray background with the grid only. Otherwise the file is
    /// decoded completely at load (OnLoad) and frozen. Any failure, such as a relative path
    /// rejected by Uri or a file that is not an image, is caught and leaves the background gray,
    /// and the grid is still drawn.
    /// </summary>
    private void UpdateGridPreviewBackground(string? path)
    {
        // Remove previous image and grid lines (they're redrawn below)
        var previousElements = GridPreviewCanvas.Children.OfType<UIElement>().Where(el => el is Line || el is Rectangle || el is Image).ToList();
        foreach (var el in previousElements)
            GridPreviewCanvas.Children.Remove(el);
        _previewImage = null;

        if (string.IsNullOrEmpty(path))
        {
            GridPreviewCanvas.Background = new SolidColorBrush(Colors.Gray);
            DrawGridAndSelection();
            return;
        }
        
        try
        {
            // Apply Blur simulation: slight zoom and blur to hint final result
            GridPreviewCanvas.Background = new SolidColorBrush(Colors.Black);

            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.UriSource = new Uri(path);
            bitmap.EndInit();
            bitmap.Freeze();

            // Stretch follows the Fit/Fill radio so the preview matches the chosen background
            // mode.
            var img = new Image
            {
                Source = bitmap,
                Stretch = BackgroundFitRadio.IsChecked == true ? Stretch.Uniform : Stretch.UniformToFill,
                RenderTransformOrigin = new System.Windows.Point(0.5, 0.5),
                Width = GridPreviewCanvas.ActualWidth,
                Height = GridPreviewCanvas.ActualHeight
            };

            _previewImage = img;
            // Apply slight zoom based on the configured percentage
            double zoomFactor = 1.0 + (BlurZoomSlider.Value / 100.0);
            _previewImage.RenderTransform = new ScaleTransform(zoomFactor, zoomFactor);
            // The blur radius equals the strength slider value in device-independent units.
            _previewImage.Effect = new BlurEffect { Radius = BlurStrengthSlider.Value, RenderingBias = RenderingBias.Performance };

            GridPreviewCanvas.Children.Add(_previewImage);
            Canvas.SetLeft(_previewImage, 0);
            Canvas.SetTop(_previewImage, 0);

            // Clip to keep the zoomed/blurred hint visible but constrained
            GridPreviewCanvas.Clip = new RectangleGeometry(new Rect(0, 0, GridPreviewCanvas.ActualWidth, GridPreviewCanvas.ActualHeight));
        }
        catch
        {
            GridPreviewCanvas.Background = new SolidColorBrush(Colors.Gray);
        }

        // Draw grid lines after image (so they're on top)
        DrawGridAndSelection();
    }

    /// <summary>
    /// Maps the click to a cell, e.g. 3x3 on 300×150 with a click at (250, 60) gives column 2, row
    /// 1, index 1·3+2+1 = 6. "Ganzes Bild" sets index 1 directly; an unknown label leaves the index
    /// unchanged but still raises SettingsChanged.
    /// </summary>
    private void GridPreviewCanvas_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        if (GridTypeCombo.SelectedItem is ComboBoxItem item)
        {
            var gridType = item.Content as string;
            int rows = 0, cols = 0;
            switch (gridType)
            {
                case "3x3 Gitter": rows = 3; cols = 3; break;
                case "4 Teile": rows = 2; cols = 2; break;
                case "6 Teile": rows = 2; cols = 3; break;
                case "Ganzes Bild":
                    _selectedGridIndex = 1;
                    OnSettingsChanged();
                    UpdateGridPreview();
                    return;
            }
            if (rows > 0 && cols > 0)
            {
                var pos = e.GetPosition(GridPreviewCanvas);
                double cellW = GridPreviewCanvas.ActualWidth / cols;
                double cellH = GridPreviewCanvas.ActualHeight / rows;
                int col = (int)(pos.X / cellW);
                int row = (int)(pos.Y / cellH);
                _selectedGridIndex = row * cols + col + 1;
            }
            OnSettingsChanged();
            UpdateGridPreview();
        }
    }

    private void PickBlurStaticImage_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new Microsoft.Win32.OpenFileDialog
        {
            Filter = ImageFormats.GetFileDialogFilter(true),
            Title = "Statisches Blur-Bild auswählen"
        };
        // On cancel nothing changes; on OK the path is stored and previewed whichever blur-source
        // radio is checked.
        if (dlg.ShowDialog() == true)
        {
            BlurStaticPathText.Text = dlg.FileName;
            EnsurePreviewAspect();
            UpdateGridPreviewBackground(dlg.FileName);
            OnSettingsChanged();
        }
    }
}
