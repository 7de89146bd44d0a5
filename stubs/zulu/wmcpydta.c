/*
 * Stand-in for WmCpyDta.dll, the display application's tagged-string channel. Sending prints
 * what zulu would receive; reading takes the tag, data and polygon text that the zulu stand-in's
 * copydata command left in zulu-copydata-<lParam>.txt in the working folder.
 */
#include <stdio.h>
#include <string.h>

#define MAX_TAG 64
#define MAX_DATA 1024
#define MAX_POLY 4096
#define WM_COPYDATA 74

static int messageId = WM_COPYDATA;

int WmCpyDta_MaxTagLen(void) { return MAX_TAG; }
int WmCpyDta_MaxDataLen(void) { return MAX_DATA; }
int WmCpyDta_MaxPolyDataLen(void) { return MAX_POLY; }
int WmCpyDta_BaseDefaultMsgId(void) { return WM_COPYDATA; }
void WmCpyDta_SetMessageId(int id) { messageId = id; }

static void ReadLine(FILE *file, char *buffer, int size)
{
    buffer[0] = '\0';
    if (fgets(buffer, size, file) != NULL)
        buffer[strcspn(buffer, "\r\n")] = '\0';
}

int WmCpyDta_GetMessage_sTagData(int hReceiver, int hSender, int lParam, char *tag, char *data, char *polygon)
{
    char path[64];
    FILE *file;

    snprintf(path, sizeof path, "zulu-copydata-%d.txt", lParam);
    file = fopen(path, "r");
    if (file == NULL)
        return 0;
    ReadLine(file, tag, MAX_TAG);
    ReadLine(file, data, MAX_DATA);
    ReadLine(file, polygon, MAX_POLY);
    fclose(file);
    remove(path);
    return 1;
}

int WmCpyDta_SendMessage_sTagData(int hReceiver, int hSender, const char *tag, const char *data, const char *polygon)
{
    printf("zulu <- copydata [%d] tag=%s data=%s polygon=%s\n", messageId, tag, data, polygon);
    fflush(stdout);
    return 1;
}
