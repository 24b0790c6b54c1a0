// Stands in for the maker's updater that UpdateManager starts as c_updater_VR.exe: there is no update, it exits at once.
static class Updater
{
    static void Main() { }
}
