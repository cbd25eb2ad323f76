/*
 * Holds the per-type configuration of an ActionType as two mutable structs: TypeSettings and the
 * nested AiSettings it carries in Ai. Parameterless constructors fill in working defaults, so
 * callers only assign the fields they need. Type-specific extras go into a string-keyed dictionary
 * via SetData and are read back with GetData.
 */
using MLEM.Misc;
using MLEM.Textures;
using TinyLife.Actions.Behaviors;
using TinyLife.Emotions;
using TinyLife.Goals;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Actions;

/// <summary>
/// Base class for all types of actions <see cref="Person"/>s can do.
/// </summary>
public partial class ActionType : IEmotionSource {

	/// <summary>
	/// The settings struct holding all the type settings of an <see cref="ActionType" />.
	/// Settings specific to an ActionType should be IGenericDataHolder's <see cref="IGenericDataHolder.SetData(string,object)" />.
	/// </summary>
	public struct TypeSettings : IGenericDataHolder {

		public string Name;
		/// <summary>
		/// Text after the last slash, e.g. "Food/Cook" gives "Cook"; with no slash LastIndexOf
		/// returns -1, so slicing starts at 0 and the whole name is kept.
		/// </summary>
		public readonly string NameWithoutCategory => this.Name[(this.Name.LastIndexOf('/') + 1)..];
		/// <summary>
		/// Every slash-separated segment except the last, e.g. "A/B/C" gives ["A", "B"]; a name
		/// with no slash gives an empty array.
		/// </summary>
		public readonly string[] Categories => this.Name.Split('/')[..^1];
		public TextureRegion Texture;
		public ObjectCategory Context;
		public CanExecuteDelegate CanExecute;
		public Type ConstructedType;
		public Func<ActionType, ActionInfo, IEnumerable<object>> ConstructorArguments;
		public Func<ActionInfo, bool, IEnumerable<ActionArgument>> PossibleArguments;
		public int MaximumArguments;
		public CanExecuteResult NoValidArgumentsResult;
		public AiSettings Ai;
		public Func<ActionInfo, bool> IsInappropriateElsewhere;
		public Func<ActionInfo, string> IconName;
		public Func<string, ActionInfo, string> GetDisplayName;
		public (SkillType Skill, int Amount) RequiredSkill;
		public AgeGroup RequiredAges;
		public EmotionType RequiredEmotion;
		public PersonalityType RequiredPersonality;
		public Func<(ActionInfo info, bool allowRepeat, MapObject destination, bool wantEvents, CanExecuteResult result), bool> IgnoreObjectConditions;
		public LotType RequiredPartnerEmployment;
		public AgeGroup RequiredPartnerAges;
		public JobType RequiredJob;

		/// <summary>
		/// Created only on the first SetData; because this is a struct, a copy taken before then
		/// will not see later writes, while copies taken after share the same dictionary.
		/// </summary>
		private Dictionary<string, object> data;
		public void SetData(string key, object data) => this.SetData<object>(key, data);
		/// <summary>
		/// Writing an existing key overwrites its value.
		/// </summary>
		public void SetData<T>(string key, T data) => (this.data ??= new())[key] = data;
		/// <summary>
		/// Returns default(T) when no data was ever set, the key is missing, or the stored value is
		/// not a T.
		/// </summary>
		public readonly T GetData<T>(string key) => this.data?.TryGetValue(key, out var value) == true && value is T tValue ? tValue : default;
		public readonly IEnumerable<string> GetDataKeys() => (IEnumerable<string>) this.data?.Keys ?? Array.Empty<string>();

		/// <summary>
		/// Chains to the parameterless constructor so every default is applied before these three
		/// fields are set.
		/// </summary>
		public TypeSettings(string name, ObjectCategory context, Type constructedType) : this()
		{
			this.Name = name;
			this.Context = context;
			this.ConstructedType = constructedType;
		}

		public TypeSettings()
		{
			this.Name = null;
			this.Texture = null;
			this.Context = null;
			this.CanExecute = (_, _) => CanExecuteResult.Valid;
			this.NoValidArgumentsResult = CanExecuteResult.Hidden;
			this.ConstructedType = null;
			this.ConstructorArguments = null;
			this.PossibleArguments = null;
			this.MaximumArguments = 1;
			this.Ai = new();
			this.IsInappropriateElsewhere = null;
			this.IconName = null;
			this.GetDisplayName = null;
			this.RequiredSkill = (default, 0);
			// XOR clears the Baby flag from All, so every age except babies qualifies by default.
			this.RequiredAges = AgeGroup.All ^ AgeGroup.Baby;
			this.RequiredEmotion = null;
			this.RequiredPersonality = null;
			this.IgnoreObjectConditions = null;
			this.RequiredPartnerEmployment = null;
			this.RequiredPartnerAges = default;
			this.RequiredJob = null;
			this.data = null;
		}

	}

	/// <summary>
	/// The AI settings struct holding all the possible AI settings of an <see cref="ActionType"/>.
	/// </summary>
	public struct AiSettings {

		public NeedType[] SolvedNeeds;
		public Func<Person, float> PassivePriority;
		public bool CanDoRandomly;
		public bool CanDoAtAnyPoint;
		public bool NeedsFreeActionSpot;
		public bool IgnoreAiDisabled;
		public bool EnqueuePriority;

		public AiSettings()
		{
			this.PassivePriority = _ => 0;
			this.SolvedNeeds = null;
			this.CanDoRandomly = false;
			this.CanDoAtAnyPoint = false;
			// The only flag here that defaults to true; the other booleans default to false.
			this.NeedsFreeActionSpot = true;
			this.IgnoreAiDisabled = false;
			this.EnqueuePriority = false;
		}

	}
}
