/* Stands in for the licence library CustomerMan that Main imports: a licence server that always refuses.
   SV_InitWebLicense answers 0 (refused); each call is told on stderr. */
#include <stdio.h>

int SV_InitWebLicense(void)
{
    fputs("CustomerMan: SV_InitWebLicense -> 0 (refused)\n", stderr);
    return 0;
}

int SV_TermWebLicense(int nInitResult)
{
    fprintf(stderr, "CustomerMan: SV_TermWebLicense(%d)\n", nInitResult);
    return 0;
}
