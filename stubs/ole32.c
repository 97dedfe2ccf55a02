/*
 * Stand-in for ole32.dll's CoRegisterMessageFilter, for Mono where there is no COM library: Mono
 * loads this file, built as libole32.so beside the exe, for "ole32.dll". Not ole32: it only keeps
 * the process's message filter, with COM's reference counting, and never calls it.
 */

typedef struct Unknown Unknown;

/* The IUnknown part of a COM object: its first field points at the table of its methods. */
struct Unknown
{
    struct
    {
        long (*QueryInterface)(Unknown *self, const void *iid, void **object);
        unsigned long (*AddRef)(Unknown *self);
        unsigned long (*Release)(Unknown *self);
    } *methods;
};

static Unknown *messageFilter;

int CoRegisterMessageFilter(Unknown *newFilter, Unknown **oldFilter)
{
    if (newFilter != 0)
        newFilter->methods->AddRef(newFilter);

    /* The reference held on the old filter goes to the caller, or is released. */
    if (oldFilter != 0)
        *oldFilter = messageFilter;
    else if (messageFilter != 0)
        messageFilter->methods->Release(messageFilter);

    messageFilter = newFilter;
    return 0; /* S_OK */
}
