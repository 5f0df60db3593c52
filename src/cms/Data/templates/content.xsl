<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:url="urn:melteno:url" exclude-result-prefixes="url">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:param name="host" />
  <xsl:param name="applicationPath" />

  <xsl:template match="/data">
    <html>
      <head><title><xsl:value-of select="currentPage/wxp/@name" /></title></head>
      <body>
        <ul class="navigation"><xsl:apply-templates select="tree/pages/wxp" /></ul>
        <h1><xsl:value-of select="currentPage/wxp/@name" /></h1>
        <dl class="fields">
          <xsl:for-each select="currentPage/wxp/*/*">
            <dt><xsl:value-of select="name()" /></dt>
            <dd class="{name()}">
              <xsl:choose>
                <xsl:when test="item/string"><xsl:value-of select="item/string" /></xsl:when>
                <xsl:when test="keys"><xsl:for-each select="keys/key"><span><xsl:value-of select="." /></span></xsl:for-each></xsl:when>
                <xsl:otherwise><xsl:value-of select="." disable-output-escaping="yes" /></xsl:otherwise>
              </xsl:choose>
            </dd>
          </xsl:for-each>
        </dl>
        <xsl:for-each select="collection/wxc">
          <div class="collection" id="{@node}">
            <h2><xsl:value-of select="@name" /></h2>
            <ul>
              <xsl:for-each select="wxr">
                <li class="record" id="record-{@id}"><xsl:value-of select="*/headline" /></li>
              </xsl:for-each>
            </ul>
          </div>
        </xsl:for-each>
        <p class="host"><xsl:value-of select="$host" /></p>
      </body>
    </html>
  </xsl:template>

  <!-- The tree as navigation: ispath marks the current page, inpath its ancestors. -->
  <xsl:template match="wxp">
    <li>
      <xsl:if test="@ispath or @inpath">
        <xsl:attribute name="class"><xsl:if test="@ispath">ispath</xsl:if><xsl:if test="@inpath">inpath</xsl:if></xsl:attribute>
      </xsl:if>
      <a href="Default.aspx{url:GetUrl(string(@path))}"><xsl:value-of select="@name" /></a>
      <xsl:if test="wxp"><ul><xsl:apply-templates select="wxp" /></ul></xsl:if>
    </li>
  </xsl:template>
</xsl:stylesheet>
