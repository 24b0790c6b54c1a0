using System.ComponentModel;
using System.Runtime.CompilerServices;
namespace System.Runtime.CompilerServices
{
    // https://devblogs.microsoft.com/dotnet/welcome-to-csharp-9-0/#init 参照
    //init-only プロパティは record 型で使われている技術です。C#9 で追加された機能であり、プロパティの初期化は一度しか行えず、コンストラクタでのみ初期化を行えます。公式サンプルでは
    //System.Runtime namespaceに含まれているIsExternalInitが使われています。
    //C#8 以前では内部的に使用されているクラスのため、手動で定義して使用する必要がある
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal class IsExternalInit { }
}
