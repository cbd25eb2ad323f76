/*
 * Declares the callback signature ActionType uses to decide whether an action may run.
 */
#nullable enable

using TinyLife.Emotions;

namespace TinyLife.Actions {
    public partial class ActionType : IEmotionSource {
        public delegate CanExecuteResult CanExecuteDelegate(ActionInfo info, bool automatic);
    }
}
