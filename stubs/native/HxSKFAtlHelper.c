/* Stands in for the USB key's HxSKFAtlHelper.dll: signs with the key file in env HX_USBKEY_KEY and exports the certificate in env HX_USBKEY_CERT. */
#include <stdio.h>
#include <stdlib.h>
#include <openssl/evp.h>
#include <openssl/pem.h>
#include <openssl/ec.h>

/* SM3withSM2 signature of the message (Z with user id 1234567812345678) as r||s into the 64-byte p_btSignedData; 0 on success. */
int Hx_SM2Sign(unsigned char *p_btCert, int p_nCertLen, unsigned char *p_btForSign, int p_nForsignLen,
               unsigned char *p_btSignedData, unsigned char *p_btPassword, int iKeyType, unsigned char *p_btSkfName, int iMsgType)
{
    FILE *f = fopen(getenv("HX_USBKEY_KEY"), "r");
    if (f == NULL)
        return -1;
    EVP_PKEY *key = PEM_read_PrivateKey(f, NULL, NULL, NULL);
    fclose(f);
    EVP_PKEY_CTX *pctx = EVP_PKEY_CTX_new(key, NULL);
    EVP_MD_CTX *mctx = EVP_MD_CTX_new();
    unsigned char der[80];
    size_t derLen = sizeof(der);
    EVP_PKEY_CTX_set1_id(pctx, "1234567812345678", 16);
    EVP_MD_CTX_set_pkey_ctx(mctx, pctx);
    int ok = EVP_DigestSignInit(mctx, NULL, EVP_sm3(), NULL, key) == 1
        && EVP_DigestSign(mctx, der, &derLen, p_btForSign, p_nForsignLen) == 1;
    if (ok)
    {
        const unsigned char *p = der;
        ECDSA_SIG *sig = d2i_ECDSA_SIG(NULL, &p, derLen);
        BN_bn2binpad(ECDSA_SIG_get0_r(sig), p_btSignedData, 32);
        BN_bn2binpad(ECDSA_SIG_get0_s(sig), p_btSignedData + 32, 32);
        ECDSA_SIG_free(sig);
    }
    EVP_MD_CTX_free(mctx);
    EVP_PKEY_CTX_free(pctx);
    EVP_PKEY_free(key);
    return ok ? 0 : -1;
}

/* The signing certificate (DER) into the caller's 4096-byte buffer; 0 on success. */
int Hx_SM2ExprotCertificateV2(unsigned char *p_btCert)
{
    FILE *f = fopen(getenv("HX_USBKEY_CERT"), "rb");
    if (f == NULL)
        return -1;
    size_t n = fread(p_btCert, 1, 4096, f);
    fclose(f);
    return n > 0 ? 0 : -1;
}

/* The stand-in holds no PIN: nothing to clear. */
void Hx_CleanKeyPIn(void)
{
}
