/*
 * Classifies a Component into a BuzaiType. Glass parts are checked first. Otherwise the component
 * name is matched against generated "3D立体(name)" labels, one per enum member, and the matched kind
 * is mapped to a type. For walls and pillars, the part names refine the result.
 */
using System.Linq;
using Assets.Scripts.Core.StructData;
using Assets.Scripts.Core.Utils;

namespace Assets.Scripts.Core
{
    public class BuzaiTypeGetter
    {
        /// <summary>
        /// Enum.GetValues and Enum.GetNames both follow value order, so each value pairs with its
        /// own name (for example, 壁 with "3D立体(壁)"). Skip(1) drops None, which works only while
        /// None stays the lowest value.
        /// </summary>
        private readonly ComponentNameTypeInfo[] componentNameTypeInfos = ((ComponentNameType[])System.Enum.GetValues(typeof(ComponentNameType)))
            .Zip(System.Enum.GetNames(typeof(ComponentNameType)), (type, name) => new ComponentNameTypeInfo(type, $"3D立体({name})"))
            .Skip(1)
            .ToArray();

        private struct ComponentNameTypeInfo
        {
            public readonly ComponentNameType type;
            public readonly string name;

            public ComponentNameTypeInfo(ComponentNameType type, string name)
            {
                this.type = type;
                this.name = name;
            }
        }

        /// <summary>
        /// The member names are the text matched against component names, so renaming a member
        /// changes which components match it.
        /// </summary>
        private enum ComponentNameType
        {
            None,
            壁,
            腰板,
            敷地,
            塀,
            面仕上げ,
            床,
            畳,
            天井,
            屋根,
            ﾊﾟﾗﾍﾟｯﾄ,
            建具,
            出窓部品,
            現場作成出窓,
            手摺,
            階段,
            ｳｯﾄﾞﾃﾞｯｷ,
            付属部品,
            部品,
            外構部品,
            ｶｳﾝﾀｰ,
            付属品,
            屋根部品,
            太陽光ﾊﾟﾈﾙ,
            内観SPEED部品,
            軒樋,
            竪樋,
            呼び樋,
            這い樋,
            集水器,
            付け梁,
            ﾎﾞｰﾀﾞｰ,
            付け石,
            特殊ｺｰﾅｰ付け柱,
            特殊付け柱,
            柱,
            基礎,
            潅木,
            ｽﾘｯﾄ,
            木,
            室内可変樹木,
            室外可変樹木,
            室内鉢,
            室外鉢,
        }

        /// <summary>
        /// Linear search in declaration order, so the first matching label wins. Returns None when
        /// nothing matches.
        /// </summary>
        private ComponentNameType GetComponentNameType(ref Component component)
        {
            for (var i = 0; i < componentNameTypeInfos.Length; i++)
            {
                if (component.name.EqualsPhrase(componentNameTypeInfos[i].name))
                {
                    return componentNameTypeInfos[i].type;
                }
            }

            return ComponentNameType.None;
        }

        public BuzaiType GetBuzaiType(ref Component component)
        {
            // Lazily evaluated, so each Any below enumerates the parts again.
            var partStrArray = component.parts.Select(i => i.name);
            // A glass part overrides every name-based rule.
            if (partStrArray.Any(i => i.EqualsPhrase("ガラス")))
            {
                return BuzaiType.ガラス;
            }

            var componentNameKind = GetComponentNameType(ref component);
            switch (componentNameKind)
            {
                case ComponentNameType.壁:
                    // Example: a part named "外壁A" contains "外壁", so the wall is classed as 外壁. A
                    // wall without such a part becomes 内壁.
                    return partStrArray.Any(i => i.IndexOf("外壁") >= 0 || (i.IndexOf("部分ｻｲﾃﾞｨﾝｸﾞ") >= 0)) ? BuzaiType.外壁 : BuzaiType.内壁;
                case ComponentNameType.手摺:
                    return BuzaiType.外壁;
                case ComponentNameType.腰板:
                    return BuzaiType.内壁;
                case ComponentNameType.敷地:
                case ComponentNameType.塀:
                case ComponentNameType.面仕上げ:
                    return BuzaiType.外構;
                case ComponentNameType.床:
                case ComponentNameType.畳:
                    return BuzaiType.床;
                case ComponentNameType.天井:
                    return BuzaiType.天井;
                case ComponentNameType.屋根:
                case ComponentNameType.ﾊﾟﾗﾍﾟｯﾄ:
                    return BuzaiType.屋根;
                case ComponentNameType.建具:
                case ComponentNameType.出窓部品:
                case ComponentNameType.現場作成出窓:
                    return BuzaiType.建具;
                case ComponentNameType.階段:
                    return BuzaiType.階段;
                case ComponentNameType.付属部品:
                case ComponentNameType.部品:
                case ComponentNameType.外構部品:
                case ComponentNameType.ｳｯﾄﾞﾃﾞｯｷ:
                case ComponentNameType.ｶｳﾝﾀｰ:
                case ComponentNameType.付属品:
                case ComponentNameType.屋根部品:
                case ComponentNameType.太陽光ﾊﾟﾈﾙ:
                case ComponentNameType.内観SPEED部品:
                case ComponentNameType.軒樋:
                case ComponentNameType.竪樋:
                case ComponentNameType.集水器:
                case ComponentNameType.ｽﾘｯﾄ:
                case ComponentNameType.呼び樋:
                case ComponentNameType.這い樋:
                    return BuzaiType.部品;
                case ComponentNameType.付け梁:
                case ComponentNameType.ﾎﾞｰﾀﾞｰ:
                case ComponentNameType.付け石:
                case ComponentNameType.特殊ｺｰﾅｰ付け柱:
                case ComponentNameType.特殊付け柱:
                    return BuzaiType.意匠;
                case ComponentNameType.柱:
                    // Needs an exact "付柱" part name, unlike the substring tests used for walls.
                    return !partStrArray.Any(i => i == "付柱") ? BuzaiType.柱 : BuzaiType.意匠;
                case ComponentNameType.基礎:
                    return BuzaiType.基礎;
                case ComponentNameType.潅木:
                case ComponentNameType.木:
                case ComponentNameType.室内可変樹木:
                case ComponentNameType.室外可変樹木:
                case ComponentNameType.室内鉢:
                case ComponentNameType.室外鉢:
                    return BuzaiType.添景;
                // Covers None, meaning no label matched.
                default:
                    return BuzaiType.None;
            }
        }
    }
}
