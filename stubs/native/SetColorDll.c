/* Stand-in for the display colour driver SetColorDll.dll: each entry point that
   MonitorManageStart and Util call appends its name and arguments as one line to the file
   named by SETCOLORDLL_LOG; the panel query answers from SETCOLORDLL_PANEL. */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>

static void log_call(const char *fmt, ...)
{
    const char *path = getenv("SETCOLORDLL_LOG");
    FILE *f;
    va_list ap;
    if (!path || !(f = fopen(path, "a"))) return;
    va_start(ap, fmt);
    vfprintf(f, fmt, ap);
    va_end(ap);
    fputc('\n', f);
    fclose(f);
}

void StopLogger(void) { log_call("StopLogger()"); }
void EnterColorObject(void) { log_call("EnterColorObject()"); }
void ExitColorObject(void) { log_call("ExitColorObject()"); }

int SetTemperature(unsigned int temp, unsigned int blue)
{
    log_call("SetTemperature(%u,%u)", temp, blue);
    return 1;
}

int SetColor_Adjust(unsigned int temp, unsigned int blue)
{
    log_call("SetColor_Adjust(%u,%u)", temp, blue);
    return 1;
}

int GetPanelVendor(void)
{
    const char *panel = getenv("SETCOLORDLL_PANEL");
    log_call("GetPanelVendor()");
    return panel ? atoi(panel) : 0;
}
