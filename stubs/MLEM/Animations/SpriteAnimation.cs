// Part of the replacement for the MLEM library, written from the game's calls.
using MLEM.Misc;
using MLEM.Textures;

namespace MLEM.Animations;

/// <summary>One frame of a <see cref="SpriteAnimation"/>: one region per layer, shown for <see cref="Seconds"/>. It can hold extra data.</summary>
public class AnimationFrame : GenericDataHolder
{
    public readonly TextureRegion[] Regions;
    public readonly double Seconds;

    public TextureRegion Region => this.Regions.Length > 0 ? this.Regions[0] : null;

    public AnimationFrame(double seconds, params TextureRegion[] regions)
    {
        this.Seconds = seconds;
        this.Regions = regions;
    }
}

/// <summary>A looping sequence of <see cref="AnimationFrame"/>s, advanced by <see cref="Update"/>.</summary>
public class SpriteAnimation
{
    private readonly AnimationFrame[] frames;
    /// <summary>How long one loop of the frames lasts.</summary>
    private readonly double loopSeconds;
    private int currentIndex;
    private double timeInFrame;

    public SpriteAnimation(params AnimationFrame[] frames)
    {
        if (frames.Length <= 0)
            throw new ArgumentException("An animation needs at least one frame", nameof(frames));
        this.frames = frames;
        this.loopSeconds = frames.Sum(f => Math.Max(0, f.Seconds));
    }

    /// <summary>An animation that shows each region as one single-layer frame for <paramref name="timePerFrame"/> seconds.</summary>
    public SpriteAnimation(double timePerFrame, params TextureRegion[] regions) : this(regions.Select(r => new AnimationFrame(timePerFrame, r)).ToArray()) { }

    public AnimationFrame this[int index] => this.frames[index];
    public AnimationFrame CurrentFrame => this.frames[this.currentIndex];
    public TextureRegion CurrentRegion => this.CurrentFrame.Region;
    public IList<TextureRegion> CurrentRegions => this.CurrentFrame.Regions;

    public void Update(TimeSpan elapsed)
    {
        this.timeInFrame += elapsed.TotalSeconds;
        // frames without a duration would never end; skip at most one full loop per update
        for (var i = 0; i < this.frames.Length && this.timeInFrame >= this.CurrentFrame.Seconds; i++) {
            this.timeInFrame -= Math.Max(0, this.CurrentFrame.Seconds);
            this.currentIndex = (this.currentIndex + 1) % this.frames.Length;
        }
        if (this.loopSeconds > 0 && this.timeInFrame > this.loopSeconds)
            this.timeInFrame %= this.loopSeconds;
    }

    /// <summary>Starts again from the first frame.</summary>
    public void Restart()
    {
        this.currentIndex = 0;
        this.timeInFrame = 0;
    }
}

/// <summary>
/// A set of animations with conditions: the current one is the highest-priority animation whose condition holds
/// (the first added among equals), or none. An animation restarts when it becomes current.
/// </summary>
public class SpriteAnimationGroup
{
    private readonly List<(SpriteAnimation Animation, Func<bool> Condition, int Priority)> animations = new();
    private SpriteAnimation lastAnimation;

    public SpriteAnimationGroup Add(SpriteAnimation anim, Func<bool> condition, int priority = 0)
    {
        // keep the list sorted by descending priority, later additions after earlier ones of the same priority
        var index = this.animations.FindIndex(a => a.Priority < priority);
        this.animations.Insert(index < 0 ? this.animations.Count : index, (anim, condition, priority));
        return this;
    }

    public SpriteAnimation CurrentAnimation {
        get {
            SpriteAnimation current = null;
            foreach (var (anim, condition, _) in this.animations) {
                if (condition()) {
                    current = anim;
                    break;
                }
            }
            if (current != this.lastAnimation) {
                current?.Restart();
                this.lastAnimation = current;
            }
            return current;
        }
    }

    public AnimationFrame CurrentFrame => this.CurrentAnimation?.CurrentFrame;
    public TextureRegion CurrentRegion => this.CurrentAnimation?.CurrentRegion;
    public IList<TextureRegion> CurrentRegions => this.CurrentAnimation?.CurrentRegions;

    public void Update(TimeSpan elapsed) => this.CurrentAnimation?.Update(elapsed);
}
