<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:param name="host" />
  <xsl:param name="applicationPath" />

  <xsl:template match="/data">
    <html>
      <head><title><xsl:value-of select="newsletter/wxnl/title" /></title></head>
      <body>
        <p class="recipient">Dear <xsl:value-of select="recipient/name" /> (<xsl:value-of select="recipient/email" />),</p>
        <h1><xsl:value-of select="newsletter/wxnl/title" /></h1>
        <p><xsl:value-of select="newsletter/wxnl/text" /></p>
        <p class="links">
          <a href="{app/optin}">Subscribe</a> | <a href="{app/optout}">Unsubscribe</a>
        </p>
        <p class="source"><xsl:value-of select="$host" />/Newsletter.aspx?id=<xsl:value-of select="newsletter/@id" /></p>
        <xsl:if test="app/read != ''"><img src="{app/read}" width="1" height="1" alt="" /></xsl:if>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
