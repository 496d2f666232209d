/*
 * STAND-IN for the launcher's native component, which is the maker's binary and not in this
 * repository. App.Core's build compiles this file into a Windows x64 DLL when
 * x86_64-w64-mingw32-gcc is on the PATH and embeds it under the resource name that NativeLoader
 * reads; a real build ships the maker's component instead. It uses Windows' own CNG (bcrypt) only.
 *
 * The export names are the values that NativeLoader's accessors return in this repository (the
 * StringTable placeholders); the signatures follow NativeLoader's delegates.
 *   probe     returns 0, so that start-up validation passes.
 *   digest    HMAC-SHA-256 keyed with part1 over the label and parts 2 to 7.
 *   aead      the decryption of the hidden strings: always refused, so none is ever decoded.
 *   open      a session holding the key digested from the key material handed in; the buffer
 *             receives the header MAC that archives under that key carry.
 *   finalize  AES-256-GCM decryption of one block: nonce = the block index (little endian, 12
 *             bytes), associated data = the archive header, tag = the block's checksum. A bad
 *             tag returns 10.
 *   close     releases a session; an unknown handle fails.
 */
#include <windows.h>
#include <bcrypt.h>
#include <stdint.h>
#include <string.h>

#define PROBE s571    /* StringTable.GetString571() */
#define DIGEST s579   /* StringTable.GetString579() */
#define AEAD s580     /* StringTable.GetString580() */
#define OPEN s581     /* StringTable.GetString581() */
#define FINALIZE s582 /* StringTable.GetString582() */
#define CLOSE s583    /* StringTable.GetString583() */

#define EXPORT __declspec(dllexport)
#define MAX_SESSIONS 64
#define TAG_MISMATCH 10

typedef struct { int used; uint8_t key[32]; } session_t;

static session_t sessions[MAX_SESSIONS];
static SRWLOCK lock = SRWLOCK_INIT;

/* HMAC-SHA-256 of the label and count parts under key; out receives up to 32 bytes. */
static int keyed_digest(const uint8_t *key, uint32_t key_length, const wchar_t *label,
                        const uint8_t **parts, const uint32_t *lengths, int count,
                        uint8_t *out, uint32_t out_length)
{
    BCRYPT_ALG_HANDLE algorithm = NULL;
    BCRYPT_HASH_HANDLE hash = NULL;
    uint8_t full[32];
    int result = 1;
    if (out_length == 0 || out_length > sizeof full)
        return 1;
    if (BCryptOpenAlgorithmProvider(&algorithm, BCRYPT_SHA256_ALGORITHM, NULL, BCRYPT_ALG_HANDLE_HMAC_FLAG) != 0)
        return 1;
    if (BCryptCreateHash(algorithm, &hash, NULL, 0, (PUCHAR)key, key_length, 0) != 0)
        goto done;
    if (label && BCryptHashData(hash, (PUCHAR)label, (ULONG)(wcslen(label) * sizeof(wchar_t)), 0) != 0)
        goto done;
    for (int i = 0; i < count; i++)
        if (lengths[i] && BCryptHashData(hash, (PUCHAR)parts[i], lengths[i], 0) != 0)
            goto done;
    if (BCryptFinishHash(hash, full, sizeof full, 0) != 0)
        goto done;
    memcpy(out, full, out_length);
    result = 0;
done:
    SecureZeroMemory(full, sizeof full);
    if (hash)
        BCryptDestroyHash(hash);
    BCryptCloseAlgorithmProvider(algorithm, 0);
    return result;
}

EXPORT int PROBE(void)
{
    return 0;
}

EXPORT int DIGEST(const wchar_t *label, const uint8_t *p1, uint32_t l1, const uint8_t *p2, uint32_t l2,
                  const uint8_t *p3, uint32_t l3, const uint8_t *p4, uint32_t l4, const uint8_t *p5, uint32_t l5,
                  const uint8_t *p6, uint32_t l6, const uint8_t *p7, uint32_t l7, uint8_t *out, uint32_t out_length)
{
    const uint8_t *parts[] = { p2, p3, p4, p5, p6, p7 };
    const uint32_t lengths[] = { l2, l3, l4, l5, l6, l7 };
    return keyed_digest(p1, l1, label, parts, lengths, 6, out, out_length);
}

EXPORT int AEAD(uint32_t mode, const uint8_t *key, uint32_t key_length, const uint8_t *input, uint32_t input_length,
                const uint8_t *context, uint32_t context_length, uint8_t *out, uint32_t out_length)
{
    return 1;
}

EXPORT int OPEN(const wchar_t *label, const uint8_t *p1, uint32_t l1, const uint8_t *p2, uint32_t l2,
                const uint8_t *p3, uint32_t l3, const uint8_t *p4, uint32_t l4, const uint8_t *p5, uint32_t l5,
                const uint8_t *p6, uint32_t l6, const uint8_t *p7, uint32_t l7, uint8_t *buffer, uint32_t buffer_length,
                uint64_t *session)
{
    /* The device private key (part 3) keys the digest of everything else handed in. */
    const uint8_t *parts[] = { p1, p2, p4, p5, p6, p7 };
    const uint32_t lengths[] = { l1, l2, l4, l5, l6, l7 };
    uint8_t key[32];
    int result = 1;
    *session = 0;
    if (keyed_digest(p3, l3, label, parts, lengths, 6, key, sizeof key) != 0 ||
        keyed_digest(key, sizeof key, label, NULL, NULL, 0, buffer, buffer_length) != 0)
        goto done;
    AcquireSRWLockExclusive(&lock);
    for (int i = 0; i < MAX_SESSIONS; i++)
    {
        if (!sessions[i].used)
        {
            sessions[i].used = 1;
            memcpy(sessions[i].key, key, sizeof key);
            *session = (uint64_t)i + 1;
            result = 0;
            break;
        }
    }
    ReleaseSRWLockExclusive(&lock);
done:
    SecureZeroMemory(key, sizeof key);
    return result;
}

EXPORT int FINALIZE(uint64_t session, const uint8_t *header, uint32_t header_length, uint32_t block,
                    const uint8_t *input, uint32_t input_length, const uint8_t *tag, uint32_t tag_length,
                    uint8_t *out, uint32_t out_length)
{
    BCRYPT_ALG_HANDLE algorithm = NULL;
    BCRYPT_KEY_HANDLE key = NULL;
    BCRYPT_AUTHENTICATED_CIPHER_MODE_INFO info;
    uint8_t nonce[12] = { 0 };
    uint8_t material[32];
    ULONG written = 0;
    int result = 1;
    NTSTATUS status;
    if (session == 0 || session > MAX_SESSIONS || tag_length != 16 || out_length < input_length)
        return 1;
    AcquireSRWLockShared(&lock);
    int known = sessions[session - 1].used;
    if (known)
        memcpy(material, sessions[session - 1].key, sizeof material);
    ReleaseSRWLockShared(&lock);
    if (!known)
        return 1;
    memcpy(nonce, &block, sizeof block);
    if (BCryptOpenAlgorithmProvider(&algorithm, BCRYPT_AES_ALGORITHM, NULL, 0) != 0)
        goto done;
    if (BCryptSetProperty(algorithm, BCRYPT_CHAINING_MODE, (PUCHAR)BCRYPT_CHAIN_MODE_GCM, sizeof(BCRYPT_CHAIN_MODE_GCM), 0) != 0 ||
        BCryptGenerateSymmetricKey(algorithm, &key, NULL, 0, material, sizeof material, 0) != 0)
        goto done;
    BCRYPT_INIT_AUTH_MODE_INFO(info);
    info.pbNonce = nonce;
    info.cbNonce = sizeof nonce;
    info.pbAuthData = (PUCHAR)header;
    info.cbAuthData = header_length;
    info.pbTag = (PUCHAR)tag;
    info.cbTag = tag_length;
    status = BCryptDecrypt(key, (PUCHAR)input, input_length, &info, NULL, 0, out, out_length, &written, 0);
    result = status == 0 ? 0 : status == (NTSTATUS)0xC000A002L ? TAG_MISMATCH : 1;
done:
    SecureZeroMemory(material, sizeof material);
    if (key)
        BCryptDestroyKey(key);
    if (algorithm)
        BCryptCloseAlgorithmProvider(algorithm, 0);
    return result;
}

EXPORT int CLOSE(uint64_t session)
{
    int result = 1;
    AcquireSRWLockExclusive(&lock);
    if (session != 0 && session <= MAX_SESSIONS && sessions[session - 1].used)
    {
        SecureZeroMemory(&sessions[session - 1], sizeof(session_t));
        result = 0;
    }
    ReleaseSRWLockExclusive(&lock);
    return result;
}
