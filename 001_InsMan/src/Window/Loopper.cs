/*
 * Holds one bindable value; Value raises no change notice, so bindings do not see later sets.
 */
namespace InsMan.Window
{
    /// <summary>
    /// 値を一つ包んでDataContextに渡す(バインドはValue)
    /// </summary>
    public class Loopper<T>
    {
        public Loopper(T value)
        {
            Value = value;
        }

        public T Value { get; set; }
    }
}
