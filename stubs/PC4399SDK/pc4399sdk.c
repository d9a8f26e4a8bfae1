/* Stand-in for the PC4399SDK native library (the 4399 game box's sign-in and billing SDK, not rebuilt here): the five
   functions src/PC4399SDK.cs imports. The game counts as started from the box; InitMGSDK signs in the account named
   by the environment variable PC4399_ACCOUNT (default "player") and calls back with the launch arguments the box
   hands on (username, time, fcm, uid, token); SetMGLogin records the sign-in; DoMGPay never pays (it answers 0,
   unpaid, through its callback). Built as libPC4399SDK.so by stubs/UnityPlayer/UnityPlayer.csproj. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef void (*InitResultCallback)(const char *res);
typedef void (*PayResultCallBack)(int res);

static char sUserId[64];
static char sUserName[64];

int IsStartFromFunnyCore(void)
{
    return 1;
}

void InitMGSDK(const char *appKey, const char *unionId, InitResultCallback callback)
{
    const char *name = getenv("PC4399_ACCOUNT");
    unsigned long uid = 5381;
    char args[256];
    if (name == NULL || *name == '\0')
        name = "player";
    for (const char *c = name; *c; c++)
        uid = uid * 33 + (unsigned char)*c;
    uid %= 1000000000UL;
    long now = (long)time(NULL);
    snprintf(args, sizeof args, "username=%s&time=%ld&fcm=0&uid=%lu&token=%08lx", name, now, uid, (unsigned long)(uid ^ now));
    callback(args);
}

void SetMGLogin(const char *userId, const char *userName)
{
    snprintf(sUserId, sizeof sUserId, "%s", userId);
    snprintf(sUserName, sizeof sUserName, "%s", userName);
}

void DoMGPay(const void *payInfo, PayResultCallBack callback)
{
    callback(0);
}

/* The caller frees the returned string (the marshaller frees with free()), so it is a fresh copy. */
char *GetMGVersion(void)
{
    return strdup("1.0");
}
