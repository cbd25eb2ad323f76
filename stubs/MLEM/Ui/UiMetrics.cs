// Part of the replacement for the MLEM.Ui library, written from the game's calls: timings of the last UI update and draw.
namespace MLEM.Ui;

public struct UiMetrics {

    public TimeSpan UpdateTime { get; set; }
    public TimeSpan DrawTime { get; set; }

    public static UiMetrics operator +(UiMetrics a, UiMetrics b) => new() {UpdateTime = a.UpdateTime + b.UpdateTime, DrawTime = a.DrawTime + b.DrawTime};

    public override string ToString() => $"UpdateTime: {this.UpdateTime}, DrawTime: {this.DrawTime}";

}
