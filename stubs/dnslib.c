/*
 * Stand-in for dnslib.dll, the DNS packet library the service calls: it parses the question names
 * of a DNS packet and sets a packet's RCODE.
 */
#include <string.h>

/*
 * The question names of the packet, joined by ';', in a buffer of the calling thread that the next
 * call reuses; NULL when the packet cannot be parsed.
 */
const char *GetDomain(const unsigned char *m_buf, int m_len)
{
    static __thread char names[2048];
    int questions, offset = 12, out = 0;

    if (!m_buf || m_len < 12)
        return NULL;
    questions = (m_buf[4] << 8) | m_buf[5];
    for (int q = 0; q < questions; q++) {
        int first_label = 1;
        if (q > 0)
            names[out++] = ';';
        for (;;) {
            int label;
            if (offset >= m_len)
                return NULL;
            label = m_buf[offset++];
            if (label == 0)
                break;
            if ((label & 0xC0) || offset + label > m_len || out + label + 2 >= (int)sizeof(names))
                return NULL;    /* questions carry no compression pointers */
            if (!first_label)
                names[out++] = '.';
            first_label = 0;
            for (int i = 0; i < label; i++) {
                unsigned char c = m_buf[offset++];
                names[out++] = (c >= 'A' && c <= 'Z') ? (char)(c + 32) : (char)c;
            }
        }
        offset += 4;            /* QTYPE and QCLASS */
    }
    names[out] = '\0';
    return out > 0 ? names : NULL;
}

/* Makes the packet a response (QR) with recursion available and the given RCODE. */
void SetRCode(unsigned char *m_buf, int m_len, unsigned int code)
{
    if (!m_buf || m_len < 12)
        return;
    m_buf[2] |= 0x80;
    m_buf[3] = (unsigned char)(0x80 | (code & 0x0F));
}
