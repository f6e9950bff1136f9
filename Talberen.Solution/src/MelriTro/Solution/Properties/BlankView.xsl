<?xml version="1.0" encoding="UTF-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
<xsl:output method="html" indent="no"/>
<xsl:template match="/">
<html><head></head><body><object classid="clsid:b2f90dda-f8b7-4cb1-8b37-84bcc121b79b"><param NAME="FormViewId" VALUE="{{FormViewId}}"/><param NAME="Layout" VALUE="{{Layout}}"/></object></body></html>
</xsl:template>
</xsl:stylesheet>
