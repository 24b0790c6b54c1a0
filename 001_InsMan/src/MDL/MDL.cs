// InsMan.MDL: the installer's model namespace (Trial.cs and Resume.cs use it); none of its types is needed yet.
namespace InsMan.MDL
{
}
