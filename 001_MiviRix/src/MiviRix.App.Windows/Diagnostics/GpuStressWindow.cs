/*
 * Renders a grid of glossy, lit spheres with WPF 3D to keep the GPU busy, counts the frames
 * actually drawn, and once a second samples hardware snapshots to show live temperature and load.
 * The constructor builds the scene and the overlay, and the Loaded handler starts the stopwatch,
 * the per-frame rendering handler and the one-second timer. Each frame advances the sphere
 * rotations and the orbiting camera. Each tick turns the frame count into FPS, records maxima and
 * loads, and closes the window when the duration has elapsed. Closing the window in any way runs
 * Finish, which stops everything and builds the GpuStressResult once.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using MiviRix.Core.Models;

namespace MiviRix.App.Windows;

/// <summary>Resultado de la prueba de estrés de la gráfica.</summary>
public sealed record GpuStressResult(
    string GpuName,
    TimeSpan Duration,
    double AverageFps,
    double? MaxTemperature,
    double? AverageLoad,
    double? MaxHotSpot,
    string Verdict);

/// <summary>
/// Prueba de estrés de la GPU: una escena 3D (WPF, sobre DirectX) con muchas esferas
/// iluminadas y materiales pulidos, girando sin parar mientras medimos los FPS reales y, ya
/// en directo, las temperaturas y la carga que va reportando el monitor de hardware.
/// </summary>
public sealed class GpuStressWindow : Window
{
    /// <summary>
    /// Called on every tick; a null snapshot, or one with no GPUs, leaves the recorded readings
    /// unchanged for that second.
    /// </summary>
    private readonly Func<HardwareSnapshot?> _latest;
    private readonly TimeSpan _duration;
    private readonly TextBlock _stats = new()
    {
        Foreground = Brushes.White, FontSize = 15, Margin = new Thickness(16),
        FontFamily = new FontFamily("Bahnschrift, Segoe UI"),
    };
    private readonly Viewport3D _viewport = new();
    private readonly List<AxisAngleRotation3D> _rotations = new();
    private readonly System.Diagnostics.Stopwatch _clock = new();
    private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromSeconds(1) };

    /// <summary>
    /// _frames covers the whole run and feeds the average FPS, while _framesThisSecond is reset on
    /// every tick.
    /// </summary>
    private int _frames, _framesThisSecond;
    private double _fps;
    /// <summary>Resultado al terminar la prueba.</summary>
    public GpuStressResult? Result { get; private set; }
    /// <summary>
    /// Stays empty if no snapshot ever reports a GPU.
    /// </summary>
    private string _gpuName = "";
    /// <summary>
    /// Null until the first reading, so the verdict can tell "no sensor" apart from a real value.
    /// </summary>
    private double? _maxTemp, _maxHotSpot;
    private readonly List<double> _loads = new();

    /// <summary>
    /// complexity sets the grid side n = 3 + complexity, so the default of 3 gives 6×6×6 = 216
    /// spheres.
    /// </summary>
    public GpuStressWindow(Func<HardwareSnapshot?> latest, TimeSpan duration, int complexity = 3)
    {
        _latest = latest;
        _duration = duration;
        Title = "MiviRix - Prueba de estrés de la gráfica";
        Width = 1280; Height = 760;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        Background = Brushes.Black;
        BuildScene(complexity);
        var grid = new Grid();
        grid.Children.Add(_viewport);
        // Panel semitransparente con las cifras en directo, sobre la escena.
        var panel = new Border
        {
            Background = new SolidColorBrush(Color.FromArgb(176, 0, 0, 0)),
            CornerRadius = new CornerRadius(8),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(12),
            Child = _stats,
        };
        grid.Children.Add(panel);
        var stop = new Button
        {
            Content = "Detener",
            Padding = new Thickness(18, 8, 18, 8),
            Margin = new Thickness(16),
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top,
        };
        stop.Click += (_, _) => Close();
        grid.Children.Add(stop);
        Content = grid;
        // Timing and frame counting begin only once the window is loaded, so scene construction is
        // not counted in the run.
        Loaded += (_, _) =>
        {
            _clock.Start();
            CompositionTarget.Rendering += OnRendering;
            _timer.Tick += OnTick;
            _timer.Start();
        };
        // Fires for the Detener button, for the timer's own Close and for the user closing the
        // window, so a result is always produced.
        Closed += (_, _) => Finish();
    }

    private void BuildScene(int complexity)
    {
        var group = new Model3DGroup();
        group.Children.Add(new AmbientLight(Color.FromRgb(40, 40, 50)));
        var colors = new[] { Colors.Cyan, Colors.Magenta, Colors.Yellow, Colors.White, Colors.DeepSkyBlue, Colors.Orange };
        // Six coloured point lights sit evenly on an ellipse at z = 8; for example, i = 1 gives
        // 60° and a position of about (6, 5.2, 8).
        for (int i = 0; i < colors.Length; i++)
        {
            var angle = i * Math.PI * 2 / colors.Length;
            group.Children.Add(new PointLight(colors[i],
                new Point3D(Math.Cos(angle) * 12, Math.Sin(angle) * 6, 8)) { Range = 60 });
        }
        // A single frozen mesh is shared by every model, with 129 × 97 vertices and 128 × 96 × 2 =
        // 24,576 triangles per sphere.
        var sphere = Sphere(128, 96);
        int n = 3 + complexity;           // n×n×n esferas
        // The fixed seed makes colours and rotation axes repeat identically on every run.
        var rng = new Random(7);
        for (int x = 0; x < n; x++)
        for (int y = 0; y < n; y++)
        for (int z = 0; z < n; z++)
        {
            var color = Color.FromArgb(200, (byte)rng.Next(60, 255), (byte)rng.Next(60, 255), (byte)rng.Next(60, 255));
            var mat = new MaterialGroup();
            mat.Children.Add(new DiffuseMaterial(new SolidColorBrush(color)));
            mat.Children.Add(new SpecularMaterial(Brushes.White, 60));
            // Using the same material on the back faces means inward-facing triangles are shaded
            // as well.
            var model = new GeometryModel3D(sphere, mat) { BackMaterial = mat };
            var axis = new Vector3D(rng.NextDouble(), rng.NextDouble(), rng.NextDouble());
            var rot = new AxisAngleRotation3D(axis, 0);
            _rotations.Add(rot);
            var t = new Transform3DGroup();
            // The order is scale, then rotate, then translate, so each sphere spins about its own
            // centre; the scale of 0.42 gives a diameter of 0.84 on a spacing of 1, so spheres do
            // not touch.
            t.Children.Add(new ScaleTransform3D(0.42, 0.42, 0.42));
            t.Children.Add(new RotateTransform3D(rot));
            // This places the grid around the origin; with n = 6, each coordinate runs from -3 to
            // 2.
            t.Children.Add(new TranslateTransform3D(x - n / 2.0, y - n / 2.0, z - n / 2.0));
            model.Transform = t;
            group.Children.Add(model);
        }
        // The starting distance grows with the grid, for example 11.4 when n = 6; OnRendering then
        // keeps that radius.
        _viewport.Camera = new PerspectiveCamera(new Point3D(0, 0, n * 1.9), new Vector3D(0, 0, -1),
            new Vector3D(0, 1, 0), 60);
        _viewport.Children.Add(new ModelVisual3D { Content = group });
        _viewport.ClipToBounds = true;
        RenderOptions.SetEdgeMode(_viewport, EdgeMode.Unspecified);
    }

    private static MeshGeometry3D Sphere(int slices, int stacks)
    {
        var mesh = new MeshGeometry3D();
        for (int stack = 0; stack <= stacks; stack++)
        {
            // v runs from pole to pole (0..π) and u goes around the sphere (0..2π); slice = slices
            // repeats the seam vertex, so each row holds slices + 1 vertices.
            var v = Math.PI * stack / stacks;
            for (int slice = 0; slice <= slices; slice++)
            {
                var u = 2 * Math.PI * slice / slices;
                var p = new Point3D(Math.Sin(v) * Math.Cos(u), Math.Cos(v), Math.Sin(v) * Math.Sin(u));
                mesh.Positions.Add(p);
                // On a unit sphere centred at the origin, the outward normal equals the position.
                mesh.Normals.Add(new Vector3D(p.X, p.Y, p.Z));
            }
        }
        for (int stack = 0; stack < stacks; stack++)
            for (int slice = 0; slice < slices; slice++)
            {
                // i0 is a vertex in this row and i1 is the same slice in the next row; each quad
                // between them is split into two triangles.
                var i0 = stack * (slices + 1) + slice;
                var i1 = i0 + slices + 1;
                mesh.TriangleIndices.Add(i0); mesh.TriangleIndices.Add(i1); mesh.TriangleIndices.Add(i0 + 1);
                mesh.TriangleIndices.Add(i1); mesh.TriangleIndices.Add(i1 + 1); mesh.TriangleIndices.Add(i0 + 1);
            }
        // Freezing makes the mesh read-only so it can be shared by all the models.
        mesh.Freeze();
        return mesh;
    }

    private void OnRendering(object? sender, EventArgs e)
    {
        var t = _clock.Elapsed.TotalSeconds;
        // Speeds are 40 + (i % 7) × 15 degrees per second, from 40 to 130; for example, i = 3 at t
        // = 2 s gives 170°.
        for (int i = 0; i < _rotations.Count; i++)
            _rotations[i].Angle = (t * (40 + i % 7 * 15)) % 360;
        // La cámara orbita y oscila alrededor de la escena.
        if (_viewport.Camera is PerspectiveCamera cam)
        {
            // The radius is recovered from the current X/Z position, so the orbit keeps the
            // distance set in BuildScene (11.4 on the first frame when n = 6).
            var radius = cam.Position.Z == 0 ? 15 : Math.Sqrt(cam.Position.X * cam.Position.X + cam.Position.Z * cam.Position.Z);
            // One orbit takes 2π / 0.3 ≈ 21 s, while the height bobs between -3 and 3.
            cam.Position = new Point3D(Math.Sin(t * 0.3) * radius, Math.Sin(t * 0.2) * 3, Math.Cos(t * 0.3) * radius);
            // The camera keeps looking back at the origin.
            cam.LookDirection = new Vector3D(-cam.Position.X, -cam.Position.Y, -cam.Position.Z);
        }
        _frames++; _framesThisSecond++;
    }

    private void OnTick(object? sender, EventArgs e)
    {
        // The timer interval is one second, so the frames counted since the last tick are used
        // directly as FPS.
        _fps = _framesThisSecond;
        _framesThisSecond = 0;
        var snap = _latest();
        // Picks the GPU reporting the most memory, treating a missing value as 0.
        var gpu = snap?.Gpus.OrderByDescending(g => g.MemoryTotalMb ?? 0).FirstOrDefault();
        if (gpu is not null)
        {
            _gpuName = gpu.Name;
            // Seeding Math.Max with 0 turns the first real reading into the maximum.
            if (gpu.Temperature is { } temperature) _maxTemp = Math.Max(_maxTemp ?? 0, temperature);
            if (gpu.HotSpotTemperature is { } hotSpot) _maxHotSpot = Math.Max(_maxHotSpot ?? 0, hotSpot);
            if (gpu.CoreLoad is { } load) _loads.Add(load);
        }
        // The overlay clamps a negative remaining time to 0 s.
        var remaining = _duration - _clock.Elapsed;
        _stats.Text =
            $"{_gpuName}\n" +
            $"FPS: {_fps:0}\n" +
            $"Temperatura: {(gpu?.Temperature is { } current ? $"{current:0} °C" : "—")}   (max {(_maxTemp is { } max ? $"{max:0} °C" : "—")})\n" +
            $"Carga GPU: {(gpu?.CoreLoad is { } currentLoad ? $"{currentLoad:0}%" : "—")}\n" +
            $"Tiempo restante: {Math.Max(0, remaining.TotalSeconds):0} s";
        // Closing raises Closed, which runs Finish.
        if (remaining <= TimeSpan.Zero) Close();
    }

    private void Finish()
    {
        // Guards against running twice, since Result is only set at the end.
        if (Result is not null) return;
        CompositionTarget.Rendering -= OnRendering;
        _timer.Stop();
        _clock.Stop();
        var seconds = _clock.Elapsed.TotalSeconds;
        // The average covers the whole elapsed time; for example, 1,800 frames in 60 s gives 30
        // FPS.
        var fps = seconds > 0 ? _frames / seconds : 0;
        var load = _loads.Count > 0 ? _loads.Average() : (double?)null;
        // Arms are checked in order, so 95 °C matches the critical case and 85 °C the high one;
        // null means no temperature was ever read.
        string verdict = _maxTemp switch
        {
            >= 92 => "Temperatura crítica bajo carga: limpiar la gráfica, revisar ventiladores y pasta térmica.",
            >= 83 => "Temperatura alta bajo carga: conviene limpiar y mejorar la ventilación de la caja.",
            null => "Sin lectura de temperatura de la GPU (abre MiviRix como administrador).",
            _ => "Temperatura correcta bajo carga.",
        };
        // Any run shorter than 20 s gets this prefix, whatever duration was requested.
        if (seconds < 20) verdict = "Prueba detenida antes de tiempo. " + verdict;
        // A null load does not match < 40, so this note appears only when loads were actually
        // measured.
        if (load is < 40) verdict += " Carga baja: esta prueba no llega a exprimir gráficas potentes; para una prueba máxima usa FurMark u OCCT.";
        Result = new GpuStressResult(_gpuName, _clock.Elapsed, fps, _maxTemp, load, _maxHotSpot, verdict);
    }
}
