/* Stand-in for the browser's fingerprint plugin (the page's JavaScript behind "__Internal"):
   the three calls the game imports, handed on to the managed stand-in that registered itself. */

typedef void (*fp_init_cb)(const char *api_key);
typedef void (*fp_request_cb)(int basic);

static fp_init_cb on_init;
static fp_request_cb on_request;

void fp_register(fp_init_cb init, fp_request_cb request)
{
    on_init = init;
    on_request = request;
}

void InitializeFingerprint(const char *api_key)
{
    if (on_init) on_init(api_key);
}

void GetFingerprint(void)
{
    if (on_request) on_request(0);
}

void GetBasicFingerprint(void)
{
    if (on_request) on_request(1);
}
